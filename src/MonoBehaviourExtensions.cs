/*
 * Schedules an action on a behaviour's coroutine runner, after a delay in seconds or after a
 * number of frames. Both paths share one coroutine that waits the seconds first, then the frames,
 * then calls the action.
 */
using UnityEngine;
using System.Collections;

public static class MonoBehaviourExtensions
{
  public static void ExecuteAfterDelay(this MonoBehaviour behaviour, System.Action func, float seconds, bool allowDebugTimeScale = false)
  {
    // With allowDebugTimeScale the delay is divided by WelriTra.DebugOptions.AnimationTimeScale: 2 s at
    // 4 waits 0.5 s.
    behaviour.StartCoroutine(DelayedExecution(func, seconds * (allowDebugTimeScale ? 1f / WelriTra.DebugOptions.AnimationTimeScale : 1f)));
  }

  public static void ExecuteAfterFrames(this MonoBehaviour behaviour, int frameCount, System.Action func)
  {
    behaviour.StartCoroutine(DelayedExecution(func, 0, frameCount));
  }

  static IEnumerator DelayedExecution(System.Action func, float seconds = 0, int frameCount = 0)
  {
    // With zero seconds and zero frames nothing is yielded, so func runs at once inside
    // StartCoroutine.
    if(seconds > 0)
    {
      yield return new WaitForSeconds(seconds);
    }

    while(frameCount > 0)
    {
      --frameCount;
      yield return null;
    }

    func();
  }
}
