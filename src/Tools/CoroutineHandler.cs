using System.Collections;
using UnityEngine;
using System;

namespace Tools
{
    /// <summary>
    /// Runs a coroutine on a MonoBehaviour and keeps track of whether it is still running.
    /// </summary>
    public class CoroutineHandler
    {
        private MonoBehaviour _behaviour;           // Behaviour we are running the coroutine on
        private IEnumerator _coroutine;             // Solver coroutine
        private System.Action _stoppedCallback;     // Called when coroutine stopped for any reason (finished or stopped)
        private IEnumerator _masterRoutine;         // Master coroutine handling completion events
        private bool _isRunning;                    // Whether Solver is running
		public string _debugName;					// Debug information name

        /// <summary>
        /// Pass in the MonoBehaviour we want to run this coroutine on.
        /// If Then if we want to be notified when the coroutine is done, pass in a callback.
        /// Finally there is an option debug name we can use if debug information gets printed to screen.
        /// </summary>
        public CoroutineHandler(MonoBehaviour behaviour, IEnumerator coroutine, System.Action stoppedCallback = null, string debugName = "unamed routine")
        {
            _behaviour = behaviour;
            _coroutine = coroutine;
            _stoppedCallback = stoppedCallback;
			_debugName = debugName;
        }

        /// <summary>
        /// True if Solver is currently running
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
        }

		/// <summary>
		/// Starts the solver.
		/// </summary>
        public CoroutineHandler Start()
        {
            // A second Start while running returns null, so chained calls get null.
            if (IsRunning)
            {
                Debug.LogWarning(_debugName + " is already running");
                return null;
            }

            // The flag is set before StartCoroutine because StartCoroutine runs the routine up to
            // its first yield at once. A routine that never yields calls End inside that call, and
            // End must leave the flag false.
            _isRunning = true;
            _masterRoutine = MasterRoutine(_coroutine);
            _behaviour.StartCoroutine(_masterRoutine);
            return this;
        }

		/// <summary>
		/// Stops the coroutine.
		/// </summary>
		/// <param name="skipCallback">If set to <c>true</c> the stopped callback is not invoked.</param>
        public void Stop(bool skipCallback = false)
        {
            if (_isRunning)
            {
                // The wrapped enumerator only advances through the master routine, so stopping the
                // master stops it too.
                _behaviour.StopCoroutine(_masterRoutine);

                if (!skipCallback)
                    End();
                else
                    _isRunning = false;
            }
            else
            {
                Debug.LogWarning("Coroutine " + _debugName + " was already stopped.");
            }
        }

		/// <summary>
		/// Tick async operation with informations about the ORIGINAL (given in the constructor) coroutine.
		/// </summary>
		/// <param name="routine">Routine.</param>
        IEnumerator MasterRoutine(IEnumerator routine)
        {
            while (_coroutine.MoveNext())
            {
                // Passing Current through lets Unity honour the wrapped routine's yield
                // instructions, such as WaitForSeconds or nested coroutines.
                yield return _coroutine.Current;
            }

            End();
        }

		/// <summary>
		/// Self clean up for the coroutine handler.
		/// </summary>
        void End()
        {
            // The flag is cleared before the callback, so the callback can call Start again.
            _isRunning = false;

            if (_stoppedCallback != null)
                _stoppedCallback();
        }
    }

    public static class CoroutineHandlerExtentions
    {
        /// <summary>
        /// Does nothing on a null or stopped handler, which avoids the "already stopped" warning.
        /// </summary>
        public static void SafeStop(this CoroutineHandler routine, bool skipCallback = false)
        {
            if (routine != null && routine.IsRunning)
                routine.Stop(skipCallback);
        }

        public static void DebugLogInfos(this CoroutineHandler routine, string routineName)
        {
            if (routine != null)
                Debug.Log(routineName + " is " + (routine.IsRunning ? "running." : "not running."));
            else
                Debug.Log(routineName + " is Null");
        }

        public static void SafeSetDebugName(this CoroutineHandler routine, string debugName)
        {
            if (routine != null)
                routine._debugName = debugName;
        }
    }
}
