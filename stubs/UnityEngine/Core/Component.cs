// Part of the Unity engine stand-in: Component, Behaviour, MonoBehaviour (coroutines, Invoke, messages).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }

		/// <summary>Called when the component is added to a blank placeholder, before Awake: it sets the
		/// references a prefab would have set, to blank children named as in Unity's default controls.</summary>
		internal virtual void OnPlaceholder() { }

		internal RectTransform PlaceholderChild(string path) { return (RectTransform)m_GameObject.transform.Find(path); }
		public Transform transform { get { return m_GameObject?.transform; } }
		public override string name { get { return m_GameObject != null ? m_GameObject.name : base.name; } set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type) { return m_GameObject.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			// Destroying a Transform here destroys its whole GameObject, unlike Unity, which
			// refuses to destroy a Transform component and logs an error telling the caller to
			// destroy the GameObject instead.
			if (this is Transform) { m_GameObject.DestroyNow(); return; }
			if (this is MonoBehaviour mb) { Lifecycle.DisableIfEnabled(mb); Lifecycle.OnDestroyed(mb); }
			else if (this is Behaviour b) Lifecycle.DisableIfEnabled(b);
			m_Destroyed = true;
			m_GameObject?.m_Components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		internal bool m_EnableCalled;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (m_GameObject == null || !m_GameObject.activeInHierarchy) return;
				if (value) Lifecycle.AwakeAndEnable(this); else Lifecycle.DisableIfEnabled(this);
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
		internal readonly List<InvokeTimer> m_Invokes = new List<InvokeTimer>();


		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			m_Coroutines.Add(co);
			co.Step();
			return co;
		}
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var r = Lifecycle.Call(this, methodName, value) as IEnumerator;
			return r == null ? null : StartCoroutine(r);
		}
		public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var co in m_Coroutines.ToArray()) if (co.m_Root == routine) co.Stop();
		}
		public void StopCoroutine(string methodName)
		{
			foreach (var co in m_Coroutines.ToArray()) if (co.m_MethodName == methodName) co.Stop();
		}
		public void StopAllCoroutines() { foreach (var co in m_Coroutines.ToArray()) co.Stop(); }

		public void Invoke(string methodName, float time) { m_Invokes.Add(new InvokeTimer { method = methodName, due = Time.time + time, repeat = -1 }); }
		public void CancelInvoke() { m_Invokes.Clear(); }
		public void CancelInvoke(string methodName) { m_Invokes.RemoveAll(i => i.method == methodName); }

		public static void print(object message) { Debug.Log(message); }
	}

	internal class InvokeTimer
	{
		public string method;
		public float due, repeat;
	}
}
