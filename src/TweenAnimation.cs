using System;
using System.Collections;
using WelriTra;
using Tools;
using UnityEngine;

/// <summary>
/// Allows you to animate anything you can imagine over time. Use the Evaluate method to do this.
/// </summary>
[Serializable]
public abstract class TweenAnimation
{
	/// <summary>
	/// Invoked from Finish when the animation ends normally.
	/// </summary>
	protected Action _callback;

	protected MonoBehaviour _behaviour;
	/// <summary>
	/// Runs on unscaled time, so the tween goes on while the game is paused.
	/// </summary>
	protected bool _realTime;
	private CoroutineHandler _routine;

	protected TweenAnimation(MonoBehaviour behaviour)
	{
		_behaviour = behaviour;
	}
	protected TweenAnimation()
	{

	}

	public virtual void Start()
	{
		IEnumerator routine = Run();
		// Finish runs through the coroutine handler's completion callback, not from Run itself.
		_routine = new CoroutineHandler(_behaviour, routine, () => { Finish(); }, string.Format("Tween animation (on gameObject \"{0}\")", _behaviour.gameObject.name))
			.Start();
	}

	/// <summary>
	/// Stops animation at next frame and wrap animation based objects to end (as if animation was stopped at the last valid frame).
	/// </summary>
	/// <remarks>This method doesn't invoke callback method.</remarks>
	public void WrapToEnd()
	{
		// Passing false stops without the abort behaviour; see the remarks above.
		_routine.SafeStop(false);
	}

	/// <summary>
	/// Stops animation at next frame and leaves animation based objects at current stage.
	/// </summary>
	/// <remarks>This method doesn't invoke callback method.</remarks>
	public void Abort()
	{
		_routine.SafeStop(true);
	}

	protected abstract bool ShouldEnd();

	protected abstract void Evaluate(float deltaTime);

	private IEnumerator Run()
	{
		// ShouldEnd is checked before the first Evaluate, so a tween already at its end never
		// evaluates.
		while (!ShouldEnd())
		{
			// Evaluate receives the debug-scaled delta time.
			Evaluate((_realTime ? Time.unscaledDeltaTime : Time.deltaTime) * DebugOptions.AnimationTimeScale);
			yield return null;
		}
	}

	protected virtual void Finish()
	{
		if (_callback != null)
		{
			_callback();
		}
	}
}

public static class TweenAnimationExtention
{
	/// <summary>
	/// Null-tolerant helpers so callers can stop a tween field that may never have been created.
	/// </summary>
	public static void SafeWrapToEnd(this TweenAnimation tween)
	{
		if (tween != null)
		{
			tween.WrapToEnd();
		}
	}

	public static void SafeAbort(this TweenAnimation tween)
	{
		if (tween != null)
		{
			tween.Abort();
		}
	}
}
