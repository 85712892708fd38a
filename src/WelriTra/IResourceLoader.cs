/*
 * An internal interface exposing one read-only flag for finished loading.
 */
namespace WelriTra
{
    interface IResourceLoader
    {
      bool HasFinishedLoading { get; }
    }
}
