/*
 * Reads a file from the streaming assets folder, blocking or through a callback. When the combined
 * path contains a URL scheme it is fetched with WWW under a timeout that yields null; otherwise it
 * is read straight from disk. The async form polls WWW in a coroutine on the given behaviour, one
 * check per frame, and calls the callback at once for disk paths.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;

namespace Tools
{
  public class StreamingAssets
  {
    public static byte[] ReadAllBytes(string relativePathname, float wwwTimeout = 15f)
    {
      string pathName = Path.Combine(Application.streamingAssetsPath, relativePathname);

      if(pathName.Contains("://"))
      {
        UnityEngine.Debug.LogWarningFormat("fixed pathname: {0}", pathName);

        WWW www = new WWW(pathName);
        // Real time since startup keeps counting while this loop blocks the frame, so the deadline
        // is still reached.
        float timeOut = Time.realtimeSinceStartup + wwwTimeout;
        while(!www.isDone)
        {
          if(Time.realtimeSinceStartup >= timeOut)
          {
            UnityEngine.Debug.LogError("Time out loading streaming asset file " + pathName);
            return null;
          }
        }
        
        return www.bytes;
      }
      else
      {
        return File.ReadAllBytes(pathName);
      }
    }

    public static void ReadAllBytesAsync(MonoBehaviour coroutineContainer, string relativePathname, Action<byte[]> callback, float wwwTimeout = 15f)
    {
      string pathName = Path.Combine(Application.streamingAssetsPath, relativePathname);
      
      if(pathName.Contains("://"))
      {
        coroutineContainer.StartCoroutine(WwwRoutine(pathName, wwwTimeout, callback));
      }
      else
      {
        callback(File.ReadAllBytes(pathName));
      }
    }

    static IEnumerator WwwRoutine(string pathname, float wwwTimeout, System.Action<byte[]> callback)
    {
      WWW www = new WWW(pathname);
      // Unscaled time keeps the timeout independent of the game's time scale.
      float timeOut = Time.unscaledTime + wwwTimeout;
      while(!www.isDone)
      {
        if(Time.unscaledTime >= timeOut)
        {
          UnityEngine.Debug.LogError("Time out loading streaming asset file " + pathname);
          callback(null);
          yield break;
        }

        yield return null;
      }

      callback(www.bytes);
    }
  }
}
