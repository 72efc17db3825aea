// Part of the Unity engine stand-in: UnityEngine.GameObject (components, activity, Find, placeholders).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		RectTransform m_Transform;

		/// <summary>Stand-in only: a blank object made for missing art. It, its clones and its children create
		/// a missing child on Transform.Find and add a missing component on GetComponent.</summary>
		public bool isPlaceholder;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_IsAsset = asset;
			// Every object here gets a RectTransform, even one outside any UI, unlike Unity, where
			// a plain GameObject has a Transform and only UI objects carry a RectTransform.
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!asset) PlayerLoop.Register(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || m_IsAsset || !m_ActiveSelf) return false;
				var p = m_Transform.m_Parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		[Obsolete("use SetActive, activeSelf or activeInHierarchy")]
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored as the layer here, unlike Unity, which logs an error for a value
		/// outside 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			if (!value && was) Lifecycle.Deactivate(this);
			m_ActiveSelf = value;
			if (value && activeInHierarchy) Lifecycle.Activate(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType)) return m_Transform;
			if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
				throw new ArgumentException("AddComponent: " + componentType + " is not a component type");
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (rt != null && GetComponentRaw(rt) == null) AddComponent(rt);
			// A component type marked DisallowMultipleComponent is still added a second time in
			// this stub, unlike Unity, which refuses and returns null when the object already has
			// one.
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (isPlaceholder) c.OnPlaceholder();
			if (activeInHierarchy) Lifecycle.AwakeAndEnable(c);
			return c;
		}

		internal Component GetComponentRaw(Type type)
		{
			foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			var c = GetComponentRaw(type);
			if (c == null && isPlaceholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				c = AddComponent(type);
			return c;
		}
		public Component GetComponent(string type)
		{
			foreach (var c in m_Components) if (!c.m_Destroyed && c.GetType().Name == type) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			var l = new List<T>();
			foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) l.Add(t);
			return l.ToArray();
		}
		public Component[] GetComponents(Type type)
		{
			var l = new List<Component>();
			foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) l.Add(c);
			return l.ToArray();
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var a = GetComponentsInChildren<T>(includeInactive);
			return a.Length > 0 ? a[0] : default(T);
		}
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			var a = GetComponentsInChildren(type, includeInactive);
			return a.Length > 0 ? a[0] : null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var l = new List<T>();
			Collect(this, includeInactive, c => { if (c is T t) l.Add(t); });
			return l.ToArray();
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var l = new List<Component>();
			Collect(this, includeInactive, c => { if (type.IsInstanceOfType(c)) l.Add(c); });
			return l.ToArray();
		}
		static void Collect(GameObject go, bool includeInactive, Action<Component> add)
		{
			if (!includeInactive && !go.activeInHierarchy && !(go.m_IsAsset && go.m_ActiveSelf)) return;
			foreach (var c in go.m_Components) if (!c.m_Destroyed) add(c);
			foreach (var ch in go.m_Transform.m_Children) Collect(ch.gameObject, includeInactive, add);
		}
		public T GetComponentInParent<T>()
		{
			for (var t = m_Transform as Transform; t != null; t = t.m_Parent)
				if (t.gameObject.activeInHierarchy || t.gameObject.m_IsAsset)
					foreach (var c in t.gameObject.m_Components) if (!c.m_Destroyed && c is T r) return r;
			return default(T);
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var l = new List<T>();
			for (var t = m_Transform as Transform; t != null; t = t.m_Parent)
				if (includeInactive || t.gameObject.activeInHierarchy || t.gameObject.m_IsAsset)
					foreach (var c in t.gameObject.m_Components) if (!c.m_Destroyed && c is T r) l.Add(r);
			return l.ToArray();
		}

		/// <summary>The active object of that name, or the object at a path "a/b" from a root.</summary>
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			string path = name.TrimStart('/');
			if (path.Contains("/"))
			{
				int i = path.IndexOf('/');
				string first = path.Substring(0, i), rest = path.Substring(i + 1);
				foreach (var go in PlayerLoop.SceneObjects())
					if (go.transform.m_Parent == null && go.name == first && go.activeInHierarchy)
					{
						var t = go.transform.FindNoCreate(rest);
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			foreach (var go in PlayerLoop.SceneObjects())
				if (go.name == path && go.activeInHierarchy) return go;
			return null;
		}
		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (activeInHierarchy) Lifecycle.Deactivate(this);
			foreach (var ch in m_Transform.m_Children.ToArray()) ch.gameObject.DestroyNow();
			foreach (var c in m_Components.ToArray())
			{
				if (c is MonoBehaviour mb) Lifecycle.OnDestroyed(mb);
				c.m_Destroyed = true;
			}
			if (m_Transform.m_Parent != null) m_Transform.m_Parent.m_Children.Remove(m_Transform);
			m_Transform.m_Parent = null;
			m_Destroyed = true;
			PlayerLoop.Unregister(this);
		}
	}
}
