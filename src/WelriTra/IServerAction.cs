/*
 * Describes one server call: its name, endpoint and parameters, plus callbacks for a dictionary
 * result or an ErrorResponse.
 */
using System;
using System.Collections.Generic;

namespace WelriTra
{
    public interface IServerAction
    {
        string ActionName { get; }
        string ApiEndpoint{ get; }
        Dictionary<string, object> Parameters { get; }
        Action<Dictionary<string, object>> SuccessCallback { get; }
        Action<ErrorResponse> ErrorCallback { get; }
    }
}
