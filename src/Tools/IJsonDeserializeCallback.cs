/*
 * Declares a single parameterless void method, OnJsonDeserialize, for implementers to provide.
 */
namespace Tools
{
  public interface IJsonDeserializeCallback
  {
    void OnJsonDeserialize();
  }
}
