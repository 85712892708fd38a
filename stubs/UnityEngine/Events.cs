// Stand-in for the Unity engine (UnityEngine.dll): UnityEngine.Events. Invoke calls the persistent
// listeners (the ones a scene or prefab wires in the editor: they are serialized, so Instantiate copies
// them onto the copy's objects), then the listeners added at run time; an exception in one is logged and
// the others still run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
		public object argument;
		public bool hasArgument;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] readonly List<Delegate> m_Calls = new List<Delegate>();
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		/// <summary>
		/// The editor's wiring (UnityEventTools.AddPersistentListener): calls the target's method, with
		/// the event's arguments or, when one is given, with this fixed argument.
		/// </summary>
		public void AddPersistentListener(Object target, string methodName, object argument = null)
		{
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = argument != null });
		}

		protected void AddCall(Delegate call) { m_Calls.Add(call); }

		protected void RemoveCall(Delegate call) { m_Calls.Remove(call); }

		public void RemoveAllListeners() { m_Calls.Clear(); }

		protected void InvokeCalls(params object[] args)
		{
			foreach (var call in m_PersistentCalls.ToArray())
			{
				if (call.target == null)
					continue;
				var values = call.hasArgument ? new[] { call.argument } : args;
				var method = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
					.FirstOrDefault(m => m.Name == call.methodName && m.GetParameters().Length == values.Length);
				if (method == null)
				{
					Debug.LogError("Missing method " + call.methodName + " on " + call.target);
					continue;
				}
				try
				{
					method.Invoke(call.target, values);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
			}
			foreach (var call in m_Calls.ToArray())
			{
				try
				{
					call.DynamicInvoke(args);
				}
				catch (System.Reflection.TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke() { InvokeCalls(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void Invoke(T0 arg0) { InvokeCalls(arg0); }
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
		public void Invoke(T0 arg0, T1 arg1) { InvokeCalls(arg0, arg1); }
	}
}
