// Part of the Unity engine stand-in: Instantiate's deep copy of a hierarchy, with Unity's serialized-field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly HashSet<string> s_EngineState = new HashSet<string> { "m_GameObject", "m_Destroyed", "m_InstanceID", "m_Name", "m_EnableCalled", "m_Awoken", "m_Started", "m_Coroutines", "m_Invokes", "m_Parent", "m_Children" };
		static readonly Assembly s_Engine = typeof(Object).Assembly;

		internal static GameObject CloneHierarchy(GameObject src, Transform parent, bool worldStays)
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var root = MakeObjects(src, map);
			root.name = src.name + "(Clone)";
			foreach (var kv in new List<KeyValuePair<object, object>>(map))
				if (kv.Key is Component c) CopyFields(c, (Component)kv.Value, map);
			root.m_ActiveSelf = false;
			root.transform.SetParent(parent, false);
			if (worldStays && src.transform.m_Parent != null)
			{
				root.transform.position = src.transform.position;
				root.transform.rotation = src.transform.rotation;
			}
			root.m_ActiveSelf = src.m_ActiveSelf;
			if (root.activeInHierarchy) Lifecycle.Activate(root);
			return root;
		}

		static GameObject MakeObjects(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name, false) { isPlaceholder = src.isPlaceholder, m_ActiveSelf = src.m_ActiveSelf, tag = src.tag, layer = src.layer };
			go.hideFlags = src.hideFlags;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (var c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_GameObject = go;
				go.m_Components.Add(nc);
				map[c] = nc;
			}
			foreach (var ch in src.transform.m_Children)
			{
				var cgo = MakeObjects(ch.gameObject, map);
				cgo.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(cgo.transform);
			}
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
		{
			for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == s_Engine;
				foreach (var f in t.GetFields(Flags))
				{
					if (f.IsStatic || f.IsNotSerialized || s_EngineState.Contains(f.Name) && engine) continue;
					if (!engine && !IsSerialized(f)) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (f.IsInitOnly && !engine) continue;
					f.SetValue(dst, CloneValue(f.GetValue(src), f.GetValue(dst), map, engine, depth));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			if (f.GetCustomAttribute<CompilerGeneratedAttribute>() != null && f.GetCustomAttribute<SerializeField>() == null) return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (typeof(UnityEventBase).IsAssignableFrom(t)) return true;
			if (t.IsAbstract || t.IsInterface || t.IsGenericType) return false;
			if (t.Assembly == s_Engine && t.IsValueType) return true;
			return t.IsSerializable;
		}

		/// <summary>The copy a clone keeps: references into the cloned hierarchy go to the clone's counterpart,
		/// lists, arrays and serializable classes are copied, events start without listeners.</summary>
		static object CloneValue(object v, object fresh, Dictionary<object, object> map, bool engine, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
			// The clone's event never carries listeners from the source event, unlike Unity, where
			// an instantiated copy keeps the persistent listeners serialized on the original
			// event.
			if (v is UnityEventBase) return fresh != null && fresh.GetType() == t ? fresh : Activator.CreateInstance(t, true);
			if (depth > 10) return engine ? v : null;
			if (v is Array a)
			{
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), null, map, engine, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var e in (IList)v) nl.Add(CloneValue(e, null, map, engine, depth + 1));
				return nl;
			}
			if (t.IsSerializable && t.Assembly != typeof(object).Assembly && !(v is Delegate))
			{
				object copy;
				try { copy = Activator.CreateInstance(t, true); } catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(t); }
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			return v;
		}
	}
}
