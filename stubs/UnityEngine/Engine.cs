// Stand-in for the Unity engine: the player loop. Unity itself can't be had here, so this class plays
// its part: it keeps the objects and scenes, calls the messages (Awake, OnEnable, Start, Update,
// LateUpdate, FixedUpdate, OnDisable, OnDestroy...) as Unity calls them, runs the coroutines and
// invokes, and destroys objects at the end of the frame. The start (Host/) and the tests drive it
// through its public members: RegisterScene, RunFrame, Reset, NewPrefab and SetPointer (the mouse).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal sealed class SceneData
	{
		internal int handle;
		internal string name;
		internal int buildIndex = -1;
		internal bool loaded;
		internal readonly List<GameObject> roots = new List<GameObject>();
	}

	public static class Engine
	{
		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<Component> s_Components = new List<Component>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> s_SceneBuilders = new Dictionary<string, Action>();
		static readonly List<string> s_SceneOrder = new List<string>();
		internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
		static readonly List<Func<bool>> s_PendingSceneOps = new List<Func<bool>>();
		static readonly Dictionary<string, MethodInfo> s_MethodCache = new Dictionary<string, MethodInfo>();
		internal static SceneData s_ActiveScene;
		static SceneData s_DontDestroyScene;
		static SceneData s_BuildingScene;
		static int s_NextSceneHandle = 1;
		static int s_DeferActivation;

		sealed class InvokeEntry
		{
			internal MonoBehaviour owner;
			internal string method;
			internal float time;
		}

		static Engine()
		{
			Reset();
		}

		#region Public entry

		/// <summary>Seconds of game time that one frame lasts (default 1/60).</summary>
		public static float FrameStep { get; set; } = 1f / 60f;

		/// <summary>
		/// Whether the device has a network: when false, Application.internetReachability says so and
		/// every WWW request fails as if no host could be found.
		/// </summary>
		public static bool NetworkReachable { get; set; } = true;

		/// <summary>Set when the game called Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>
		/// Registers a scene: the build action creates the scene's objects, as the scene file would
		/// hold them. Their Awake and OnEnable run once it returns.
		/// </summary>
		public static void RegisterScene(string name, Action build)
		{
			if (!s_SceneBuilders.ContainsKey(name))
				s_SceneOrder.Add(name);
			s_SceneBuilders[name] = build;
		}

		/// <summary>Creates a prefab: an object that belongs to no scene and receives no messages until it is instantiated.</summary>
		public static GameObject NewPrefab(string name)
		{
			var go = new GameObject(name);
			SetScene(go, null);
			return go;
		}

		/// <summary>
		/// Forgets every object, scene, coroutine, PlayerPrefs cache and clock, and optionally moves
		/// Application.persistentDataPath. Registered scenes stay registered.
		/// </summary>
		public static void Reset(string persistentDataPath = null)
		{
			foreach (var go in s_GameObjects.ToArray())
				go.m_Destroyed = true;
			foreach (var c in s_Components.ToArray())
				c.m_Destroyed = true;
			s_GameObjects.Clear();
			s_Components.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_PendingDestroys.Clear();
			s_PendingSceneOps.Clear();
			s_Scenes.Clear();
			s_DeferActivation = 0;
			s_BuildingScene = null;
			QuitRequested = false;
			NetworkReachable = true;
			Input.s_Pointer = null;
			Input.s_KeysDown.Clear();
			SceneManager.ClearEvents();
			Time.Reset();
			if (persistentDataPath != null)
				Application.s_PersistentDataPath = persistentDataPath;
			PlayerPrefs.Reload();
			s_DontDestroyScene = new SceneData { handle = s_NextSceneHandle++, name = "DontDestroyOnLoad", loaded = true };
			s_ActiveScene = new SceneData { handle = s_NextSceneHandle++, name = string.Empty, loaded = true };
			s_Scenes.Add(s_ActiveScene);
		}

		/// <summary>Runs one frame of the player loop.</summary>
		public static void RunFrame()
		{
			Time.BeginFrame(FrameStep);
			RunSceneOps();
			RunInitializeOnLoadMethods();
			RunStarts();
			// FixedUpdate is called exactly once per frame, whatever FrameStep is; Unity calls it
			// zero or more times per frame so that it keeps pace with Time.fixedDeltaTime.
			CallOnLive("FixedUpdate");
			CallOnLive("Update");
			RunCoroutines(false);
			RunInvokes();
			CallOnLive("LateUpdate");
			RunCoroutines(true);
			RunDestroys();
			Input.s_KeysDown.Clear();
		}

		/// <summary>Holds the left mouse button down at a screen position, or releases it (null).</summary>
		public static void SetPointer(Vector2? screenPosition)
		{
			Input.s_Pointer = screenPosition.HasValue ? (Vector3?)(Vector3)screenPosition.Value : null;
		}

		/// <summary>Presses a key for the next frame (the device's back key is KeyCode.Escape).</summary>
		public static void PressKey(KeyCode key)
		{
			Input.s_KeysDown.Add(key);
		}

		/// <summary>Sends OnApplicationPause(paused) to every live MonoBehaviour, as Unity does when the app goes to the background or comes back.</summary>
		public static void SetApplicationPaused(bool paused)
		{
			foreach (var mb in LiveBehaviours().ToList())
				CallMessage(mb, "OnApplicationPause", paused);
		}

		internal static void Quit()
		{
			foreach (var mb in LiveBehaviours().ToList())
				CallMessage(mb, "OnApplicationQuit");
			// Only OnApplicationQuit is sent and a flag set; the objects stay alive and the loop
			// keeps running if it is still driven, whereas a Unity player goes on to send
			// OnDisable and OnDestroy to its objects and then exits.
			QuitRequested = true;
		}

		static bool s_InitializeOnLoadDone;

		// Unity runs the static methods marked [RuntimeInitializeOnLoadMethod] once, when the game starts.
		static void RunInitializeOnLoadMethods()
		{
			// The marked methods run together in the first RunFrame, after that frame's queued
			// scene loads have built and awoken their objects, and their loadType is ignored;
			// Unity runs BeforeSceneLoad methods before the first scene's Awake calls and
			// AfterSceneLoad methods after them.
			if (s_InitializeOnLoadDone)
				return;
			s_InitializeOnLoadDone = true;
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic || assembly.GetName().Name.StartsWith("System") || assembly.GetName().Name.StartsWith("Microsoft"))
					continue;
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				foreach (var type in types)
					foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0)
						{
							try
							{
								m.Invoke(null, null);
							}
							catch (TargetInvocationException e)
							{
								Debug.LogException(e.InnerException);
							}
						}
			}
		}

		#endregion

		#region Registry

		internal static void RegisterGameObject(GameObject go)
		{
			s_GameObjects.Add(go);
			SetScene(go, s_BuildingScene ?? s_ActiveScene);
		}

		internal static IEnumerable<GameObject> AllGameObjects()
		{
			return s_GameObjects.Where(g => !g.m_Destroyed).ToList();
		}

		static void SetScene(GameObject go, SceneData scene)
		{
			if (go.m_Scene != null)
				go.m_Scene.roots.Remove(go);
			go.m_Scene = scene;
			if (scene != null && (go.m_Transform == null || go.m_Transform.m_Parent == null))
				scene.roots.Add(go);
		}

		internal static GameObject RootOf(GameObject go)
		{
			return go.transform.root.gameObject;
		}

		internal static IList<Transform> SiblingsOf(Transform t)
		{
			if (t.m_Parent != null)
				return t.m_Parent.m_Children;
			var scene = t.gameObject.m_Scene;
			if (scene == null)
				return new List<Transform> { t };
			return new SiblingList(scene.roots);
		}

		// A view of a scene's root objects as a list of their transforms, so sibling order can change.
		sealed class SiblingList : System.Collections.ObjectModel.Collection<Transform>
		{
			readonly List<GameObject> _roots;
			internal SiblingList(List<GameObject> roots) : base(roots.Select(r => r.transform).ToList()) { _roots = roots; }
			protected override void InsertItem(int index, Transform item) { base.InsertItem(index, item); _roots.Insert(index, item.gameObject); }
			protected override void RemoveItem(int index) { _roots.RemoveAt(index); base.RemoveItem(index); }
		}

		internal static string PathOf(GameObject go)
		{
			var parts = new List<string>();
			for (var t = go.transform; t != null; t = t.m_Parent)
				parts.Insert(0, t.gameObject.name);
			return string.Join("/", parts);
		}

		/// <summary>
		/// The object and its children, depth first. Without includeInactive, as Unity searches them,
		/// the object itself is always there and only its active children are.
		/// </summary>
		internal static IEnumerable<GameObject> Descendants(GameObject go, bool includeInactive)
		{
			yield return go;
			foreach (var child in go.transform.m_Children.ToArray())
				if (includeInactive || child.gameObject.activeInHierarchy)
					foreach (var g in Descendants(child.gameObject, includeInactive))
						yield return g;
		}

		internal static void Reparent(Transform t, Transform parent)
		{
			var go = t.gameObject;
			if (t.m_Parent != null)
				t.m_Parent.m_Children.Remove(t);
			else if (go.m_Scene != null)
				go.m_Scene.roots.Remove(go);
			t.m_Parent = parent;
			if (parent != null)
			{
				parent.m_Children.Add(t);
				foreach (var g in Descendants(go, true))
					g.m_Scene = parent.gameObject.m_Scene;
			}
			else
			{
				var scene = go.m_Scene ?? s_ActiveScene;
				foreach (var g in Descendants(go, true))
					g.m_Scene = scene;
				scene.roots.Add(go);
			}
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null)
				return;
			go = RootOf(go);
			if (go.m_Scene != null)
				go.m_Scene.roots.Remove(go);
			foreach (var g in Descendants(go, true))
				g.m_Scene = s_DontDestroyScene;
			s_DontDestroyScene.roots.Add(go);
		}

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			if (typeof(GameObject).IsAssignableFrom(type))
				return s_GameObjects.Where(g => !g.m_Destroyed && (g.activeInHierarchy || includeInactive)).Cast<Object>().ToList();
			return s_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c) && c.gameObject != null
			                               && (includeInactive || c.gameObject.activeInHierarchy)).Cast<Object>().ToList();
		}

		#endregion

		#region Components and activation

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type");
				return null;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && go.GetComponent(t) == null && !(t == typeof(RectTransform) && go.transform is RectTransform))
						AddComponent(go, t);
			if (type == typeof(RectTransform) || type == typeof(Transform))
			{
				if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform))
					ReplaceTransform(go, new RectTransform());
				return go.m_Transform;
			}
			var component = (Component)Activator.CreateInstance(type, true);
			Cloner.InitSerializedDefaults(component);
			AttachComponent(go, component);
			RefreshActivation(go, false);
			return component;
		}

		internal static void AttachComponent(GameObject go, Component component)
		{
			component.m_GameObject = go;
			go.m_Components.Add(component);
			s_Components.Add(component);
		}

		internal static void ReplaceTransform(GameObject go, Transform t)
		{
			var old = go.m_Transform;
			t.m_GameObject = go;
			t.m_LocalPosition = old.m_LocalPosition;
			t.m_LocalRotation = old.m_LocalRotation;
			t.m_LocalScale = old.m_LocalScale;
			t.m_Parent = old.m_Parent;
			t.m_Children.AddRange(old.m_Children);
			foreach (var c in t.m_Children)
				c.m_Parent = t;
			if (old.m_Parent != null)
				old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
			go.m_Components[go.m_Components.IndexOf(old)] = t;
			s_Components[s_Components.IndexOf(old)] = t;
			go.m_Transform = t;
			old.m_Destroyed = true;
		}

		/// <summary>
		/// Brings the messages of a hierarchy in line with its state: Awake and OnEnable for what has
		/// become active and enabled, OnDisable for what no longer is.
		/// </summary>
		internal static void RefreshActivation(GameObject go, bool recurse = true)
		{
			if (s_DeferActivation > 0 || go.m_Destroyed)
				return;
			bool active = go.activeInHierarchy;
			foreach (var c in go.m_Components.ToArray())
			{
				if (c.m_Destroyed)
					continue;
				var b = c as Behaviour;
				var mb = c as MonoBehaviour;
				if (active)
				{
					if (mb != null && !mb.m_Awoken)
					{
						mb.m_Awoken = true;
						CallMessage(mb, "Awake");
					}
					if (b != null && b.m_Enabled && !b.m_OnEnableCalled && go.activeInHierarchy && !b.m_Destroyed)
					{
						b.m_OnEnableCalled = true;
						CallMessage(b, "OnEnable");
					}
					else if (b != null && !b.m_Enabled && b.m_OnEnableCalled)
					{
						b.m_OnEnableCalled = false;
						CallMessage(b, "OnDisable");
					}
				}
				else
				{
					if (b != null && b.m_OnEnableCalled)
					{
						b.m_OnEnableCalled = false;
						CallMessage(b, "OnDisable");
					}
					if (mb != null)
						StopCoroutines(mb, co => true);
				}
			}
			if (recurse)
				foreach (var child in go.transform.m_Children.ToArray())
					RefreshActivation(child.gameObject);
		}

		static IEnumerable<MonoBehaviour> LiveBehaviours()
		{
			return s_Components.OfType<MonoBehaviour>().Where(mb => !mb.m_Destroyed && mb.m_OnEnableCalled);
		}

		static void RunStarts()
		{
			foreach (var mb in LiveBehaviours().Where(mb => !mb.m_Started).ToList())
			{
				if (mb.m_Destroyed || !mb.m_OnEnableCalled || mb.m_Started)
					continue;
				// An object destroyed before its first frame (a duplicate singleton) never starts.
				if (s_PendingDestroys.Any(kv => kv.Value <= Time.time && (kv.Key == mb || kv.Key == mb.gameObject)))
					continue;
				mb.m_Started = true;
				var result = CallMessage(mb, "Start") as IEnumerator;
				if (result != null)
					StartCoroutine(mb, result);
			}
		}

		static void CallOnLive(string message)
		{
			foreach (var mb in LiveBehaviours().Where(mb => mb.m_Started).ToList())
				if (!mb.m_Destroyed && mb.m_OnEnableCalled)
					CallMessage(mb, message);
		}

		#endregion

		#region Messages

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + "::" + name;
			if (s_MethodCache.TryGetValue(key, out var cached))
				return cached;
			MethodInfo found = null;
			for (var t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				         .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
				         .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			s_MethodCache[key] = found;
			return found;
		}

		/// <summary>Calls a message on one object if it has it; an exception is logged and the loop goes on.</summary>
		internal static object CallMessage(object target, string name, object arg = null)
		{
			var method = FindMethod(target.GetType(), name);
			if (method == null)
				return null;
			try
			{
				var ps = method.GetParameters();
				return method.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? DefaultOf(ps[0].ParameterType) });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }

		internal static bool SendMessage(GameObject go, string name, object value)
		{
			bool received = false;
			// Behaviours on an inactive object, and disabled ones, receive the message here too;
			// Unity does not send messages to inactive objects.
			foreach (var mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
			{
				if (mb.m_Destroyed || FindMethod(mb.GetType(), name) == null)
					continue;
				received = true;
				CallMessage(mb, name, value);
			}
			return received;
		}

		#endregion

		#region Coroutines and invokes

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName = null)
		{
			if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			s_Coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			co.m_LastStepFrame = Time.frameCount;
			co.m_Wait = null;
			co.m_Child = null;
			co.m_EndOfFrame = false;
			try
			{
				if (!co.m_Routine.MoveNext())
				{
					co.m_Done = true;
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				co.m_Done = true;
				return;
			}
			object y = co.m_Routine.Current;
			switch (y)
			{
				case WaitForSeconds ws:
					co.m_ResumeTime = Time.time + ws.m_Seconds;
					co.m_Wait = ws;
					break;
				case WaitForEndOfFrame _:
					co.m_EndOfFrame = true;
					break;
				case Coroutine child:
					co.m_Child = child;
					break;
				case CustomYieldInstruction custom:
					co.m_Wait = custom;
					break;
				case AsyncOperation op:
					co.m_Wait = op;
					break;
				case IEnumerator nested:
					co.m_Child = StartCoroutine(co.m_Owner, nested);
					if (co.m_Child != null)
						co.m_Child.m_NestedIn = co;
					break;
				// WaitForFixedUpdate lands here, so it resumes after the next frame's Update as
				// yield null does; Unity resumes it right after FixedUpdate.
				default:
					co.m_Wait = null;
					break;
			}
		}

		static bool Ready(Coroutine co)
		{
			if (co.m_Child != null)
				return co.m_Child.m_Done;
			switch (co.m_Wait)
			{
				case WaitForSeconds _:
					return Time.time >= co.m_ResumeTime;
				case CustomYieldInstruction custom:
					return !custom.keepWaiting;
				case AsyncOperation op:
					return op.isDone;
				default:
					return true;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var co in s_Coroutines.ToArray())
			{
				if (co.m_Done || co.m_EndOfFrame != endOfFrame)
					continue;
				if (!endOfFrame && co.m_LastStepFrame == Time.frameCount)
					continue;
				bool ready;
				try
				{
					ready = Ready(co);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.m_Done = true;
					continue;
				}
				if (ready)
					Step(co);
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var co in s_Coroutines)
				if (co.m_Owner == (object)owner && which(co))
					co.m_Done = true;
			// A nested routine stops with the coroutine that runs it.
			foreach (var co in s_Coroutines)
				for (var parent = co.m_NestedIn; parent != null && !co.m_Done; parent = parent.m_NestedIn)
					if (parent.m_Done)
						co.m_Done = true;
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time)
		{
			s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_Invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (var entry in s_Invokes.ToArray())
			{
				if (entry.owner.m_Destroyed)
				{
					s_Invokes.Remove(entry);
					continue;
				}
				if (Time.time < entry.time)
					continue;
				s_Invokes.Remove(entry);
				CallMessage(entry.owner, entry.method);
			}
		}

		#endregion

		#region Destroy

		internal static void Destroy(Object obj, float t)
		{
			if (obj == null)
				return;
			s_PendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		static void RunDestroys()
		{
			foreach (var kv in s_PendingDestroys.ToArray())
			{
				if (Time.time < kv.Value && kv.Value > 0f && kv.Value - Time.time > 1e-6f)
					continue;
				s_PendingDestroys.Remove(kv);
				DestroyNow(kv.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			if (obj is GameObject go)
			{
				var all = Descendants(go, true).ToList();
				foreach (var g in all)
					foreach (var c in g.m_Components.ToArray())
						Disable(c);
				foreach (var g in all)
				{
					foreach (var c in g.m_Components.ToArray())
						Kill(c);
					g.m_Destroyed = true;
					s_GameObjects.Remove(g);
				}
				var t = go.m_Transform;
				if (t.m_Parent != null)
					t.m_Parent.m_Children.Remove(t);
				else if (go.m_Scene != null)
					go.m_Scene.roots.Remove(go);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else if (obj is Component component)
			{
				// A component that another component on the object requires through
				// RequireComponent is destroyed all the same here; Unity refuses and logs an
				// error.
				Disable(component);
				Kill(component);
				component.gameObject?.m_Components.Remove(component);
			}
			else
			{
				obj.m_Destroyed = true;
			}
		}

		static void Disable(Component c)
		{
			if (c is Behaviour b && b.m_OnEnableCalled)
			{
				b.m_OnEnableCalled = false;
				CallMessage(b, "OnDisable");
			}
		}

		static void Kill(Component c)
		{
			if (c.m_Destroyed)
				return;
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb, co => true);
				CancelInvokes(mb, null);
				if (mb.m_Awoken)
					CallMessage(mb, "OnDestroy");
			}
			c.m_Destroyed = true;
			s_Components.Remove(c);
		}

		#endregion

		#region Instantiate

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Tuple<Vector3, Quaternion> placement)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is ScriptableObject so)
			{
				// The copy receives no Awake or OnEnable here; Unity sends both to a
				// ScriptableObject that Instantiate creates.
				var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
				Cloner.CopyFields(so, copy, new Dictionary<Object, Object>());
				copy.name = so.name + "(Clone)";
				return copy;
			}
			var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				var shallow = (Object)Cloner.ShallowClone(original);
				shallow.name = original.name + "(Clone)";
				return shallow;
			}

			var map = new Dictionary<Object, Object>();
			GameObject clone;
			s_DeferActivation++;
			try
			{
				clone = Cloner.CloneHierarchy(sourceGo, map);
				clone.name = sourceGo.name + "(Clone)";
				if (parent != null)
					clone.transform.SetParent(parent, worldSpace);
				if (placement != null)
				{
					clone.transform.position = placement.Item1;
					clone.transform.rotation = placement.Item2;
				}
			}
			finally
			{
				s_DeferActivation--;
			}
			RefreshActivation(clone);
			return original is GameObject ? clone : map[original];
		}

		#endregion

		#region Scenes

		internal static SceneData ActiveScene { get { return s_ActiveScene; } }

		internal static IEnumerable<SceneData> LoadedScenes { get { return s_Scenes.Where(s => s.loaded); } }

		internal static int BuildIndexOf(string name) { return s_SceneOrder.IndexOf(name); }

		internal static string SceneNameAt(int buildIndex)
		{
			return buildIndex >= 0 && buildIndex < s_SceneOrder.Count ? s_SceneOrder[buildIndex] : null;
		}

		internal static void SetActiveScene(SceneData scene)
		{
			var previous = s_ActiveScene;
			s_ActiveScene = scene;
			SceneManager.RaiseActiveSceneChanged(new Scene(previous), new Scene(scene));
		}

		/// <summary>Queues a scene load for the start of the next frame, as Unity does.</summary>
		internal static AsyncOperation QueueLoad(string name, LoadSceneMode mode)
		{
			// The whole load runs at the start of the next frame, so isDone turns true after one
			// frame and progress never shows anything between 0 and 0.9; in Unity an asynchronous
			// load can span several frames with progress rising as it goes.
			var op = new AsyncOperation();
			s_PendingSceneOps.Add(() =>
			{
				if (!op.allowSceneActivation)
				{
					op.m_Progress = 0.9f;
					return false;
				}
				LoadNow(name, mode);
				op.Complete();
				return true;
			});
			return op;
		}

		static void RunSceneOps()
		{
			var ops = s_PendingSceneOps.ToArray();
			s_PendingSceneOps.Clear();
			foreach (var op in ops)
			{
				try
				{
					if (!op())
						s_PendingSceneOps.Add(op);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		static void LoadNow(string name, LoadSceneMode mode)
		{
			if (!s_SceneBuilders.TryGetValue(name, out var build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			if (mode == LoadSceneMode.Single)
				foreach (var s in s_Scenes.Where(s => s.loaded).ToList())
					UnloadNow(s);

			var scene = new SceneData { handle = s_NextSceneHandle++, name = name, buildIndex = BuildIndexOf(name) };
			s_Scenes.Add(scene);
			var previousBuilding = s_BuildingScene;
			s_BuildingScene = scene;
			s_DeferActivation++;
			try
			{
				build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				s_DeferActivation--;
				s_BuildingScene = previousBuilding;
			}
			scene.loaded = true;
			if (mode == LoadSceneMode.Single || s_ActiveScene == null || !s_ActiveScene.loaded)
			{
				SetActiveScene(scene);
				Time.LevelLoaded();
			}
			foreach (var root in scene.roots.ToArray())
				RefreshActivation(root);
			SceneManager.RaiseSceneLoaded(new Scene(scene), mode);
		}

		internal static void UnloadNow(SceneData scene)
		{
			if (scene == null || !scene.loaded)
				return;
			foreach (var root in scene.roots.ToArray())
				DestroyNow(root);
			scene.loaded = false;
			s_Scenes.Remove(scene);
			if (s_ActiveScene == scene)
				s_ActiveScene = s_Scenes.FirstOrDefault(s => s.loaded);
			SceneManager.RaiseSceneUnloaded(new Scene(scene));
		}

		internal static SceneData FindScene(int handle) { return s_Scenes.FirstOrDefault(s => s.handle == handle) ?? (s_DontDestroyScene.handle == handle ? s_DontDestroyScene : null); }

		#endregion
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Done;
		internal object m_Wait;
		internal Coroutine m_Child;
		internal Coroutine m_NestedIn;
		internal bool m_EndOfFrame;
		internal float m_ResumeTime;
		internal int m_LastStepFrame;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_WaitUntilTime;
		public WaitForSecondsRealtime(float time) { m_WaitUntilTime = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_WaitUntilTime; } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal float m_Progress;
		bool m_Done;

		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Done ? 1f : m_Progress; } }
		public bool allowSceneActivation { get; set; } = true;
		/// <summary>
		/// A handler added after Complete has run is never called here; Unity calls a handler that
		/// is registered after completion right away.
		/// </summary>
		public event Action<AsyncOperation> completed;

		internal void Complete()
		{
			m_Done = true;
			completed?.Invoke(this);
		}
	}
}
