// Part of the Unity engine stand-in: Camera, Light, Animator, Animation, AnimationCurve, GL, CrashReport, JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

	/// <summary>Draws nothing; converts between world and screen points with a pinhole model of the screen.</summary>
	public sealed class Camera : Behaviour
	{
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;

		/// <summary>The first enabled camera tagged "MainCamera" on an active object, as Unity.</summary>
		public static Camera main
		{
			get
			{
				foreach (var go in PlayerLoop.SceneObjects())
					if (go.tag == "MainCamera" && go.activeInHierarchy)
						foreach (var c in go.m_Components) if (c is Camera cam && cam.enabled && !cam.m_Destroyed) return cam;
				return null;
			}
		}

		float Focal { get { return Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2); } }
		float OrthoScale { get { return Screen.height / 2f / orthographicSize; } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var c = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			if (orthographic) return new Vector3(Screen.width / 2f + c.x * OrthoScale, Screen.height / 2f + c.y * OrthoScale, c.z);
			float z = Math.Abs(c.z) < 1e-6f ? 1e-6f : c.z;
			return new Vector3(Screen.width / 2f + c.x / z * Focal, Screen.height / 2f + c.y / z * Focal, c.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			Vector3 c = orthographic
				? new Vector3((s.x - Screen.width / 2f) / OrthoScale, (s.y - Screen.height / 2f) / OrthoScale, s.z)
				: new Vector3((s.x - Screen.width / 2f) * s.z / Focal, (s.y - Screen.height / 2f) * s.z / Focal, s.z);
			return transform.position + transform.rotation * c;
		}
	}

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
	}

	public struct AnimatorStateInfo
	{
		internal string m_Name;
		internal float m_NormalizedTime;
		/// <summary>
		/// The stored state name is compared as plain text, so only the exact string given to Play
		/// matches, while Unity also accepts the layer-qualified path of the state.
		/// </summary>
		public bool IsName(string name) { return name == m_Name; }
		public float normalizedTime { get { return m_NormalizedTime; } }
	}

	/// <summary>There are no animation clips: a state played is at its end (normalizedTime 1) from the next frame.</summary>
	public class Animator : Behaviour
	{
		string m_State = "";
		int m_PlayFrame = -1;

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
		/// <summary>
		/// The layer and normalizedTime arguments are ignored in this stub, unlike Unity, which
		/// starts the state at the given normalized time.
		/// </summary>
		public void Play(string stateName, int layer, float normalizedTime) { m_State = stateName; m_PlayFrame = Time.frameCount; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { m_Name = m_State, m_NormalizedTime = Time.frameCount > m_PlayFrame ? 1f : 0f };
		}
	}

	public sealed class AnimationState
	{
		public string name { get; set; }
	}

	/// <summary>Legacy animation; a blank model has no clips.</summary>
	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_States = new List<AnimationState>();
		public int GetClipCount() { return m_States.Count; }
		public AnimationState this[string name] { get { return m_States.Find(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return m_States.GetEnumerator(); }
		/// <summary>Nothing to fade to without clips.</summary>
		public void CrossFade(string animation) { }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	/// <summary>Hermite curve through its keys, clamped at both ends.</summary>
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time)); }
		public int length { get { return keys.Length; } }
		public float Evaluate(float t)
		{
			if (keys.Length == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			if (t >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
			int i = 0;
			while (keys[i + 1].time < t) i++;
			Keyframe a = keys[i], b = keys[i + 1];
			float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}
	}

	/// <summary>Immediate-mode drawing; nothing is drawn here, calls only keep their begin/end pairing.</summary>
	public static class GL
	{
		public const int QUADS = 7, LINES = 1;
		static int s_Mode = -1, s_Depth;
		public static void PushMatrix() { s_Depth++; }
		public static void PopMatrix() { if (s_Depth > 0) s_Depth--; }
		public static void LoadPixelMatrix() { }
		public static void Begin(int mode) { s_Mode = mode; }
		public static void End() { s_Mode = -1; }
		public static void Color(Color c) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public sealed class CrashReport
	{
		CrashReport() { }
		/// <summary>No crash reports are kept.</summary>
		public static CrashReport[] reports { get { return new CrashReport[0]; } }
	}

	/// <summary>Unity's JSON: the public fields (and [SerializeField] ones) of the object, no properties, no [NonSerialized];
	/// keys the JSON lacks keep their defaults. Handed on to Newtonsoft.Json.</summary>
	public static class JsonUtility
	{
		sealed class FieldsOnly : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var l = new List<MemberInfo>();
				for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
							&& !typeof(Delegate).IsAssignableFrom(f.FieldType)) l.Add(f);
				return l;
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
		}
		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldsOnly(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			try { return JsonConvert.DeserializeObject(json, type, s_Settings) ?? Activator.CreateInstance(type); }
			catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message, ex); }
		}
	}
}
