// Part of the Unity engine stand-in: the player loop (frames, messages, coroutines, Invoke, Destroy at frame end).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Stand-in for Unity's player loop. Tests and the host step it frame by frame; everything runs
	/// on the thread that calls Frame.</summary>
	public static class PlayerLoop
	{
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
		static readonly List<Action> s_ResetHandlers = new List<Action>();

		static int s_Dead;

		internal static void Register(GameObject go) { s_Objects.Add(go); }
		internal static void Unregister(GameObject go)
		{
			if (++s_Dead > 64 && s_Dead > s_Objects.Count / 2) { s_Objects.RemoveAll(o => o.m_Destroyed); s_Dead = 0; }
		}
		/// <summary>The live scene objects in creation order.</summary>
		internal static List<GameObject> SceneObjects()
		{
			var l = new List<GameObject>(s_Objects.Count);
			foreach (var o in s_Objects) if (!o.m_Destroyed) l.Add(o);
			return l;
		}
		internal static int RootIndex(GameObject go)
		{
			int i = 0;
			foreach (var o in s_Objects) { if (o == go) return i; if (!o.m_Destroyed && o.transform.m_Parent == null) i++; }
			return -1;
		}
		internal static void ScheduleDestroy(Object obj, float t) { s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		internal static void Track(AsyncOperation op) { s_Operations.Add(op); }
		/// <summary>Lets other parts of the stand-in clear their static state on Reset.</summary>
		internal static void OnReset(Action a) { s_ResetHandlers.Add(a); }

		/// <summary>Runs one frame: Start for new behaviours, Update, coroutines (null, WaitForSeconds, nested
		/// IEnumerator, Coroutine, AsyncOperation, CustomYieldInstruction), Invoke timers, LateUpdate,
		/// AsyncOperation.completed, WaitForEndOfFrame, then Destroy of the objects due.</summary>
		public static void Frame(float deltaTime = 1f / 30)
		{
			Time.Advance(deltaTime);
			Input.BeginFrame();

			foreach (var mb in Behaviours())
				if (!mb.m_Started && mb.m_Awoken && mb.m_EnableCalled && !mb.m_Destroyed)
				{
					mb.m_Started = true;
					if (Lifecycle.Call(mb, "Start") is IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
				}
			// Frame never sends FixedUpdate in this stub, unlike Unity, which calls it on a fixed
			// timestep (zero or more times per frame). Update runs only for behaviours that have
			// started, are enabled and are not destroyed.
			foreach (var mb in Behaviours())
				if (mb.m_Started && mb.m_EnableCalled && !mb.m_Destroyed) Lifecycle.Call(mb, "Update");

			foreach (var mb in Behaviours())
				foreach (var co in mb.m_Coroutines.ToArray())
					if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) co.Tick(false);

			foreach (var mb in Behaviours())
				foreach (var inv in mb.m_Invokes.ToArray())
				{
					if (mb.m_Destroyed || Time.time < inv.due || !mb.m_Invokes.Contains(inv)) continue;
					if (inv.repeat >= 0) inv.due += Math.Max(inv.repeat, 1e-4f); else mb.m_Invokes.Remove(inv);
					Lifecycle.Call(mb, inv.method);
				}

			foreach (var mb in Behaviours())
				if (mb.m_Started && mb.m_EnableCalled && !mb.m_Destroyed) Lifecycle.Call(mb, "LateUpdate");

			foreach (var op in s_Operations.ToArray())
			{
				bool done;
				try { done = op.isDone; } catch (Exception ex) { Debug.LogException(ex); done = true; }
				if (done) { s_Operations.Remove(op); op.FireCompleted(); }
			}

			foreach (var mb in Behaviours())
				foreach (var co in mb.m_Coroutines.ToArray())
					if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) co.Tick(true);

			foreach (var kv in s_PendingDestroy.ToArray())
				if (kv.Value <= Time.time)
				{
					s_PendingDestroy.Remove(kv);
					if (kv.Key) kv.Key.DestroyNow();
				}
		}

		/// <summary>Runs frames of deltaTime until the given seconds of game time have passed. Frames keep
		/// pace with the wall clock, as on a device, so that web requests and other real work finish.</summary>
		public static void RunFor(float seconds, float deltaTime = 1f / 30)
		{
			float start = Time.time, end = start + seconds;
			var clock = System.Diagnostics.Stopwatch.StartNew();
			do { Frame(deltaTime); Pace(clock, Time.time - start); } while (Time.time < end - 1e-5f);
		}

		/// <summary>Runs frames until cond() is true (checked before each frame); false if maxSeconds of game
		/// time passed first. Frames keep pace with the wall clock.</summary>
		public static bool RunUntil(Func<bool> cond, float maxSeconds = 10f, float deltaTime = 1f / 30)
		{
			float start = Time.time, end = start + maxSeconds;
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!cond())
			{
				if (Time.time >= end - 1e-5f) return false;
				Frame(deltaTime);
				Pace(clock, Time.time - start);
			}
			return true;
		}

		static void Pace(System.Diagnostics.Stopwatch clock, float gameSeconds)
		{
			int ahead = (int)(gameSeconds * 1000 - clock.ElapsedMilliseconds);
			if (ahead > 0) System.Threading.Thread.Sleep(ahead);
		}

		/// <summary>Destroys every object and clears the engine's static state (time, input, pending work,
		/// loaded resources). Application.persistentDataPath keeps its value.</summary>
		public static void Reset()
		{
			foreach (var go in SceneObjects()) if (go && go.transform.m_Parent == null) go.DestroyNow();
			foreach (var go in SceneObjects()) if (go) go.DestroyNow();
			s_Objects.Clear();
			s_Dead = 0;
			s_PendingDestroy.Clear();
			s_Operations.Clear();
			Time.ResetClock();
			Input.ResetState();
			foreach (var a in s_ResetHandlers) a();
		}

		internal static void SendToAll(string message, object arg)
		{
			foreach (var mb in Behaviours()) if (!mb.m_Destroyed && mb.m_Awoken) Lifecycle.Call(mb, message, arg);
		}

		static List<MonoBehaviour> Behaviours()
		{
			var l = new List<MonoBehaviour>();
			foreach (var go in s_Objects)
				if (!go.m_Destroyed && go.transform.m_Parent == null) Collect(go, l);
			return l;
		}
		static void Collect(GameObject go, List<MonoBehaviour> l)
		{
			if (!go.m_ActiveSelf) return;
			foreach (var c in go.m_Components) if (c is MonoBehaviour mb) l.Add(mb);
			foreach (var ch in go.transform.m_Children) Collect(ch.gameObject, l);
		}
	}

	/// <summary>Unity's messages (Awake, OnEnable, ...) and activity changes.</summary>
	internal static class Lifecycle
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_Cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		static MethodInfo[] Methods(Type type, string name)
		{
			var key = new KeyValuePair<Type, string>(type, name);
			if (!s_Cache.TryGetValue(key, out var found))
			{
				var l = new List<MethodInfo>();
				for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var m in t.GetMethods(Flags))
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
							&& !l.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition())) l.Add(m);
				s_Cache[key] = found = l.ToArray();
			}
			return found;
		}

		/// <summary>Calls the message on the behaviour if it has one (with no parameter, or with arg); an
		/// exception is logged, as Unity does.</summary>
		internal static object Call(MonoBehaviour mb, string name, object arg = null)
		{
			MethodInfo pick = null;
			foreach (var m in Methods(mb.GetType(), name))
			{
				var ps = m.GetParameters();
				if (ps.Length == 0 && arg == null) { pick = m; break; }
				if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsInstanceOfType(arg))) { pick = m; if (arg != null) break; }
				if (ps.Length == 0 && pick == null) pick = m;
			}
			if (pick == null) return null;
			try { return pick.Invoke(mb, pick.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, mb); return null; }
		}

		internal static void AwakeAndEnable(Component c)
		{
			if (c.m_Destroyed || c.m_GameObject == null || !c.m_GameObject.activeInHierarchy) return;
			var mb = c as MonoBehaviour;
			if (mb != null && !mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(mb, "Awake");
			}
			if (c is Behaviour b && b.m_Enabled && !b.m_EnableCalled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
			{
				b.m_EnableCalled = true;
				if (mb != null) Call(mb, "OnEnable");
			}
		}

		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (var c in go.m_Components.ToArray()) AwakeAndEnable(c);
			foreach (var ch in go.transform.m_Children.ToArray())
				if (ch.gameObject.m_ActiveSelf && go.activeInHierarchy) Activate(ch.gameObject);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (var c in go.m_Components.ToArray())
				if (c is Behaviour b)
				{
					DisableIfEnabled(b);
					if (b is MonoBehaviour mb) { mb.StopAllCoroutines(); }
				}
			foreach (var ch in go.transform.m_Children.ToArray())
				if (ch.gameObject.m_ActiveSelf) Deactivate(ch.gameObject);
		}

		internal static void DisableIfEnabled(Behaviour b)
		{
			if (!b.m_EnableCalled) return;
			b.m_EnableCalled = false;
			if (b is MonoBehaviour mb) Call(mb, "OnDisable");
		}

		internal static void OnDestroyed(MonoBehaviour mb)
		{
			mb.StopAllCoroutines();
			mb.m_Invokes.Clear();
			if (mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy");
		}
	}

	/// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		internal string m_MethodName;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		object m_Wait;
		int m_YieldFrame;
		float m_ResumeAt;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Root = routine;
			m_Stack.Push(routine);
			var mn = routine.GetType().Name;
			if (mn.StartsWith("<") && mn.IndexOf('>') > 1) m_MethodName = mn.Substring(1, mn.IndexOf('>') - 1);
		}

		internal void Stop()
		{
			m_Done = true;
			m_Stack.Clear();
			m_Owner?.m_Coroutines.Remove(this);
		}

		internal void Tick(bool endOfFrame)
		{
			if (m_Done) return;
			bool ready;
			if (m_Wait is WaitForEndOfFrame) ready = endOfFrame;
			else if (endOfFrame) ready = false;
			else if (Time.frameCount <= m_YieldFrame) ready = false;
			else if (m_Wait is WaitForSeconds) ready = Time.time >= m_ResumeAt - 1e-5f;
			else if (m_Wait is Coroutine co) ready = co.m_Done;
			else if (m_Wait is AsyncOperation op) ready = op.isDone;
			else ready = true;
			if (ready) Step();
		}

		internal void Step()
		{
			while (!m_Done)
			{
				var top = m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex, m_Owner); Stop(); return; }
				if (m_Done) return;
				if (!more)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0) { Stop(); return; }
					continue;
				}
				var cur = top.Current;
				m_YieldFrame = Time.frameCount;
				m_Wait = cur;
				if (cur is WaitForSeconds ws) { m_ResumeAt = Time.time + ws.m_Seconds; return; }
				// Any other YieldInstruction, such as WaitForFixedUpdate, is kept in m_Wait and
				// matches none of the cases in Tick, so the coroutine resumes in the next frame.
				// In Unity, WaitForFixedUpdate instead waits for the next physics step.
				if (cur is Coroutine || cur is AsyncOperation || cur is YieldInstruction || cur == null) return;
				if (cur is IEnumerator nested) { m_Wait = null; m_Stack.Push(nested); continue; }
				return;
			}
		}
	}
}
