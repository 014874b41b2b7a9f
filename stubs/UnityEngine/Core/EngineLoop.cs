// Stand-in for the Unity engine: the player loop. Not Unity API: the one frame-step entry point that the player
// stand-in calls in real time and tests call with a fixed delta time. Also runs the script messages, coroutines and
// destruction the way Unity 5.4 does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		sealed class Messages
		{
			/// <summary>
			/// These eight are the only messages this loop sends; unlike Unity's player loop, it
			/// runs no FixedUpdate and no physics step.
			/// </summary>
			public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
		}

		static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();
		static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Object> s_pendingDestroy = new List<Object>();
		static readonly List<KeyValuePair<Object, double>> s_timedDestroy = new List<KeyValuePair<Object, double>>();
		static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>();
		static readonly ConcurrentQueue<Tuple<string, string, LogType>> s_logs = new ConcurrentQueue<Tuple<string, string, LogType>>();
		static int s_mainThread = -1;
		static bool s_inEndOfFrame;
		static bool s_quitRan;

		/// <summary>Set by Application.Quit(); the player ends its loop when it sees it.</summary>
		public static bool QuitRequested { get; private set; }

		/// <summary>
		/// One frame: advances Time (scaled by Time.timeScale), latches the keys pressed since the last step, runs pending
		/// Starts, Update, coroutines, LateUpdate, end-of-frame coroutines, then the destroys that are due.
		/// </summary>
		public static void Step(float deltaTime)
		{
			s_mainThread = Environment.CurrentManagedThreadId;
			Time.Advance(deltaTime);
			LatchInput();
			while (s_logs.TryDequeue(out var log))
				Application.RaiseLog(log.Item1, log.Item2, log.Item3);

			RunStarts();
			s_behaviours.RemoveAll(b => b.m_Destroyed);
			var tick = s_behaviours.ToArray();
			foreach (var b in tick)
				Tick(b, MessagesOf(b.GetType()).Update);
			RunCoroutines(false);
			foreach (var b in tick)
				Tick(b, MessagesOf(b.GetType()).LateUpdate);
			RunCoroutines(true);
			ProcessDestroys();
		}

		/// <summary>The key counts as pressed (GetKeyDown and GetKey) during the next Step only. Callable from any thread.</summary>
		public static void PressKey(KeyCode key)
		{
			lock (s_pressed)
				s_pressed.Add(key);
		}

		/// <summary>For tests: destroys every live object at once (OnDisable/OnDestroy run), clears coroutines, pending destroys, keys and the quit flag. Time keeps running.</summary>
		public static void Reset()
		{
			s_mainThread = Environment.CurrentManagedThreadId;
			foreach (var o in s_pendingDestroy.ToArray())
				DestroyNow(o);
			foreach (var go in s_gameObjects.ToArray())
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
					DestroyNow(go);
			foreach (var go in s_gameObjects.ToArray())
				DestroyNow(go);
			foreach (var c in s_coroutines)
				c.m_Done = true;
			s_gameObjects.Clear();
			s_behaviours.Clear();
			s_pendingStart.Clear();
			s_coroutines.Clear();
			s_pendingDestroy.Clear();
			s_timedDestroy.Clear();
			lock (s_pressed)
				s_pressed.Clear();
			Input.s_Down.Clear();
			Input.s_Held.Clear();
			while (s_logs.TryDequeue(out _))
			{
			}
			QuitRequested = false;
			s_quitRan = false;
		}

		internal static IEnumerable<GameObject> GameObjects => s_gameObjects;

		internal static void Register(GameObject go) => s_gameObjects.Add(go);

		internal static void Quit()
		{
			if (!s_quitRan)
			{
				s_quitRan = true;
				foreach (var b in s_behaviours.ToArray())
					if (!b.m_Destroyed && !b.m_Destroying)
						Send(b, MessagesOf(b.GetType()).OnApplicationQuit);
			}
			QuitRequested = true;
		}

		// Log events from threads other than the one running the frames are raised at the next Step.
		internal static void Log(string condition, string stackTrace, LogType type)
		{
			if (s_mainThread != -1 && Environment.CurrentManagedThreadId != s_mainThread)
				s_logs.Enqueue(Tuple.Create(condition, stackTrace, type));
			else
				Application.RaiseLog(condition, stackTrace, type);
		}

		static void LatchInput()
		{
			Input.s_Down.Clear();
			Input.s_Held.Clear();
			lock (s_pressed)
			{
				Input.s_Down.UnionWith(s_pressed);
				Input.s_Held.UnionWith(s_pressed);
				s_pressed.Clear();
			}
		}

		#region Messages

		static Messages MessagesOf(Type type)
		{
			if (!s_messages.TryGetValue(type, out var m))
			{
				m = new Messages
				{
					Awake = Find(type, "Awake"),
					OnEnable = Find(type, "OnEnable"),
					Start = Find(type, "Start"),
					Update = Find(type, "Update"),
					LateUpdate = Find(type, "LateUpdate"),
					OnDisable = Find(type, "OnDisable"),
					OnDestroy = Find(type, "OnDestroy"),
					OnApplicationQuit = Find(type, "OnApplicationQuit")
				};
				s_messages[type] = m;
			}
			return m;
		}

		// The most derived parameterless instance method of that name, public or not.
		static MethodInfo Find(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				var m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
				if (m != null && !m.IsGenericMethodDefinition)
					return m;
			}
			return null;
		}

		// Runs a message; an exception is logged as Unity does and the frame goes on.
		static object Send(MonoBehaviour b, MethodInfo m)
		{
			if (m == null)
				return null;
			try
			{
				return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		/// <summary>Brings a script's Awake / OnEnable / OnDisable state in line with its enabled flag and its object's activity.</summary>
		internal static void Refresh(MonoBehaviour b)
		{
			var go = b.m_GameObject;
			if (b.m_Destroyed || go == null || !go.m_Live)
				return;
			if (!b.m_Awoken)
			{
				if (b.m_Destroying || go.m_Destroying || !go.activeInHierarchy)
					return;
				b.m_Awoken = true;
				s_behaviours.Add(b);
				s_pendingStart.Add(b);
				Send(b, MessagesOf(b.GetType()).Awake);
			}
			bool should = !b.m_Destroyed && !b.m_Destroying && !go.m_Destroying && b.enabled && go.activeInHierarchy;
			if (should == b.m_OnEnabled)
				return;
			b.m_OnEnabled = should;
			Send(b, should ? MessagesOf(b.GetType()).OnEnable : MessagesOf(b.GetType()).OnDisable);
		}

		/// <summary>After SetActive or a reparent: runs Awake/OnEnable or OnDisable through the subtree whose activity changed; deactivation stops coroutines.</summary>
		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			if (!go.m_Live || go.m_Destroying || go.activeInHierarchy == wasActive)
				return;
			Propagate(go, !wasActive);
		}

		static void Propagate(GameObject go, bool active)
		{
			foreach (var c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour b && b.m_GameObject == go)
				{
					if (!active)
						StopAll(b);
					Refresh(b);
				}
			}
			foreach (var child in go.m_Transform.m_Children.ToArray())
				if (child.m_GameObject.m_ActiveSelf)
					Propagate(child.m_GameObject, active);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 100 && s_pendingStart.Count > 0; pass++)
			{
				var list = s_pendingStart.ToArray();
				s_pendingStart.Clear();
				bool started = false;
				foreach (var b in list)
				{
					if (b.m_Destroyed || b.m_Started)
						continue;
					if (!b.m_OnEnabled)
					{
						s_pendingStart.Add(b);
						continue;
					}
					started = true;
					StartNow(b);
				}
				if (!started)
					break;
			}
		}

		static void StartNow(MonoBehaviour b)
		{
			b.m_Started = true;
			if (Send(b, MessagesOf(b.GetType()).Start) is IEnumerator routine && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
				StartCoroutine(b, routine);
		}

		static void Tick(MonoBehaviour b, MethodInfo m)
		{
			if (m == null || b.m_Destroyed || !b.m_OnEnabled)
				return;
			if (!b.m_Started)
			{
				s_pendingStart.Remove(b);
				StartNow(b);
				if (b.m_Destroyed || !b.m_OnEnabled)
					return;
			}
			Send(b, m);
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (Object.IsNull(owner) || owner.m_Destroying || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("No coroutine started on '" + owner?.name + "': its game object is inactive or gone.");
				return null;
			}
			var c = new Coroutine { m_Owner = owner, m_Root = routine };
			owner.m_Coroutines.Add(c);
			s_coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutine(Coroutine c)
		{
			c.m_Done = true;
			c.m_Owner.m_Coroutines.Remove(c);
		}

		static void StopAll(MonoBehaviour b)
		{
			foreach (var c in b.m_Coroutines)
				c.m_Done = true;
			b.m_Coroutines.Clear();
		}

		// Runs the coroutine to its next yield and records what it waits for.
		static void Advance(Coroutine c)
		{
			c.m_Wait = Coroutine.Wait.None;
			c.m_Custom = null;
			c.m_Child = null;
			bool more;
			try
			{
				more = c.m_Root.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (c.m_Done)
				return;
			if (!more)
			{
				StopCoroutine(c);
				return;
			}
			int frame = Time.frameCount;
			c.m_ReadyFrame = frame + 1;
			switch (c.m_Root.Current)
			{
				case WaitForSeconds w:
					c.m_Wait = Coroutine.Wait.Seconds;
					c.m_ReadyTime = Time.timeExact + w.m_Seconds;
					break;
				case WaitForEndOfFrame _:
					c.m_Wait = Coroutine.Wait.EndOfFrame;
					c.m_ReadyFrame = s_inEndOfFrame ? frame + 1 : frame;
					break;
				case Coroutine child:
					c.m_Wait = Coroutine.Wait.Child;
					c.m_Child = child;
					break;
				case CustomYieldInstruction custom:
					c.m_Wait = Coroutine.Wait.Custom;
					c.m_Custom = custom;
					break;
				case IEnumerator nested:
					c.m_Child = StartCoroutine(c.m_Owner, nested);
					c.m_Wait = c.m_Child != null ? Coroutine.Wait.Child : Coroutine.Wait.Frame;
					break;
				default:
					c.m_Wait = Coroutine.Wait.Frame;
					break;
			}
		}

		static bool IsReady(Coroutine c, bool endOfFrame)
		{
			if (Time.frameCount < c.m_ReadyFrame && c.m_Wait != Coroutine.Wait.Child)
				return false;
			switch (c.m_Wait)
			{
				case Coroutine.Wait.EndOfFrame:
					return endOfFrame;
				case Coroutine.Wait.Seconds:
					return !endOfFrame && Time.timeExact >= c.m_ReadyTime - 1E-06;
				case Coroutine.Wait.Child:
					return !endOfFrame && c.m_Child.m_Done;
				case Coroutine.Wait.Custom:
					if (endOfFrame)
						return false;
					try
					{
						return !c.m_Custom.keepWaiting;
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						StopCoroutine(c);
						return false;
					}
				default:
					return !endOfFrame;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			s_inEndOfFrame = endOfFrame;
			foreach (var c in s_coroutines.ToArray())
			{
				if (c.m_Done)
					continue;
				if (Object.IsNull(c.m_Owner) || c.m_Owner.m_Destroying)
					StopCoroutine(c);
				else if (IsReady(c, endOfFrame) && !c.m_Done)
					Advance(c);
			}
			s_coroutines.RemoveAll(c => c.m_Done);
			s_inEndOfFrame = false;
		}

		#endregion

		#region Destruction

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (Object.IsNull(obj))
				return;
			if (t > 0f)
				s_timedDestroy.Add(new KeyValuePair<Object, double>(obj, Time.timeExact + t));
			else if (!obj.m_PendingDestroy)
			{
				obj.m_PendingDestroy = true;
				s_pendingDestroy.Add(obj);
			}
		}

		static void ProcessDestroys()
		{
			for (int i = 0; i < s_timedDestroy.Count; i++)
			{
				if (s_timedDestroy[i].Value <= Time.timeExact + 1E-06)
				{
					ScheduleDestroy(s_timedDestroy[i].Key, 0f);
					s_timedDestroy.RemoveAt(i--);
				}
			}
			for (int pass = 0; pass < 100 && s_pendingDestroy.Count > 0; pass++)
			{
				var list = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach (var o in list)
				{
					o.m_PendingDestroy = false;
					DestroyNow(o);
				}
			}
			s_gameObjects.RemoveAll(g => g.m_Destroyed);
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
				return;
			switch (obj)
			{
				case GameObject go:
					DestroyGameObject(go);
					break;
				case Transform t:
					Debug.LogError("A Transform goes only with its game object; destroy that instead ('" + t.name + "').");
					break;
				case Component c:
					DestroyComponent(c);
					break;
				default:
					obj.m_Destroyed = true;
					break;
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour b)
			{
				if (b.m_Destroying)
					return;
				b.m_Destroying = true;
				StopAll(b);
				if (b.m_OnEnabled)
				{
					b.m_OnEnabled = false;
					Send(b, MessagesOf(b.GetType()).OnDisable);
				}
				if (b.m_Awoken)
					Send(b, MessagesOf(b.GetType()).OnDestroy);
			}
			c.m_GameObject?.m_Components.Remove(c);
			c.m_Destroyed = true;
		}

		// OnDisable for the whole subtree, then OnDestroy, then it is detached and every part compares equal to null.
		static void DestroyGameObject(GameObject go)
		{
			if (go.m_Destroying)
				return;
			var all = new List<GameObject>();
			CollectTree(go, all);
			foreach (var g in all)
				g.m_Destroying = true;
			foreach (var g in all)
			{
				foreach (var c in g.m_Components.ToArray())
				{
					if (c is MonoBehaviour b)
					{
						StopAll(b);
						if (b.m_OnEnabled)
						{
							b.m_OnEnabled = false;
							Send(b, MessagesOf(b.GetType()).OnDisable);
						}
					}
				}
			}
			foreach (var g in all)
				foreach (var c in g.m_Components.ToArray())
					if (c is MonoBehaviour b && b.m_Awoken && !b.m_Destroyed)
						Send(b, MessagesOf(b.GetType()).OnDestroy);
			var t = go.m_Transform;
			t.m_Parent?.m_Children.Remove(t);
			t.m_Parent = null;
			foreach (var g in all)
			{
				foreach (var c in g.m_Components)
					c.m_Destroyed = true;
				g.m_Destroyed = true;
			}
		}

		static void CollectTree(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (var child in go.m_Transform.m_Children.ToArray())
				CollectTree(child.m_GameObject, all);
		}

		#endregion
	}
}
