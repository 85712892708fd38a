using UnityEngine;

namespace WelriTra
{
    /// <summary>
    /// Anything on the play area that can be targeted.
    /// </summary>
    public interface IEntity
    {
      Transform Transform { get; }
      GameObject GameObject { get; }
    }
}
