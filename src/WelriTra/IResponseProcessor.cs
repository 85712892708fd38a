/*
 * Declares a single Process method taking a string-keyed dictionary of objects.
 */
using System.Collections.Generic;

namespace WelriTra
{
    public interface IResponseProcessor
    {
        void Process(Dictionary<string, object> data);
    }
}
