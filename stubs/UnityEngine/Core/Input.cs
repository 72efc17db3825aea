// Part of the Unity engine stand-in: Input (keys, mouse, touches), KeyCode, Touch, TouchPhase.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>No device: a key is down only in the frame after Input.PressKey.
	/// The Android back key is KeyCode.Escape. There are no touches; the mouse stays at (0,0).</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> s_Pending = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly List<Touch> s_Touches = new List<Touch>();

		/// <summary>Stand-in only: presses the key for the next frame (GetKeyDown, GetMouseButtonDown and GetMouseButton true in it, GetMouseButtonUp true in the one after).</summary>
		public static void PressKey(KeyCode key) { s_Pending.Add(key); }

		internal static void BeginFrame()
		{
			s_Up.Clear();
			foreach (var k in s_Held) if (!s_Pending.Contains(k)) s_Up.Add(k);
			s_Held.Clear();
			s_Down.Clear();
			foreach (var k in s_Pending) { s_Down.Add(k); s_Held.Add(k); }
			s_Pending.Clear();
		}
		internal static void ResetState() { s_Pending.Clear(); s_Down.Clear(); s_Up.Clear(); s_Held.Clear(); s_Touches.Clear(); }

		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return s_Down.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButton(int button) { return s_Held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return s_Up.Contains(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get; internal set; }
		/// <summary>No mouse wheel or pointer motion here: every axis reads 0.</summary>
		public static float GetAxis(string axisName) { return 0f; }
		public static int touchCount { get { return s_Touches.Count; } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
	}
}
