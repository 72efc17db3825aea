// Part of the Unity engine stand-in: Debug, Time, Application, Screen, SystemInfo and their enums.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
	public enum ApplicationInstallMode { Unknown = 0, Store = 1, DeveloperBuild = 2, Adhoc = 3, Enterprise = 4, Editor = 5 }
	public enum BatteryStatus { Unknown = 0, Charging = 1, Discharging = 2, NotCharging = 3, Full = 4 }
	public enum UserAuthorization { WebCam = 1, Microphone = 2 }

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}

	/// <summary>Writes to standard error (standard output is the host's).</summary>
	public static class Debug
	{
		static void Write(LogType type, string msg, string stack = "")
		{
			Console.Error.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + msg + (type == LogType.Exception ? "\n" + stack : ""));
		}
		public static void Log(object message) { Write(LogType.Log, message?.ToString() ?? "Null"); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString() ?? "Null"); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write(LogType.Error, message?.ToString() ?? "Null"); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
	}

	/// <summary>Game time advances only in PlayerLoop.Frame; realtimeSinceStartup is wall-clock time.</summary>
	public static class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
		internal static void ResetClock()
		{
			deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public static class Application
	{
		static string s_PersistentDataPath;

		/// <summary>A writable folder beside the program ("persistentData"); set it to point the app elsewhere
		/// (tests use a temporary folder). Created when read.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null) s_PersistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistentData");
				Directory.CreateDirectory(s_PersistentDataPath);
				return s_PersistentDataPath;
			}
			set { s_PersistentDataPath = value; }
		}
		/// <summary>The folder "StreamingAssets" beside the program.</summary>
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); } }
		/// <summary>The stand-in plays an Android device (the back key is KeyCode.Escape).</summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		/// <summary>
		/// This is a fixed value in this stub, whereas Unity reports the device's actual network
		/// state.
		/// </summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static bool runInBackground { get; set; }
		public static ApplicationInstallMode installMode { get { return ApplicationInstallMode.DeveloperBuild; } }

		/// <summary>Set by Quit; the host stops its loop.</summary>
		public static bool isQuitting { get; private set; }

		/// <summary>Sends OnApplicationQuit to the active behaviours.</summary>
		public static void Quit()
		{
			if (isQuitting) return;
			isQuitting = true;
			PlayerLoop.SendToAll("OnApplicationQuit", null);
		}
		/// <summary>No browser here: the address is logged.</summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		/// <summary>Granted at once (the camera stand-in needs no permission).</summary>
		public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { return new AsyncOperation { m_Done = true }; }
		/// <summary>
		/// This always returns true in this stub, whereas Unity reports whether the user has
		/// granted the permission.
		/// </summary>
		public static bool HasUserAuthorization(UserAuthorization mode) { return true; }

		static Application() { PlayerLoop.OnReset(() => isQuitting = false); }
	}


	/// <summary>A portrait phone screen of 1080 x 1920.</summary>
	public static class Screen
	{
		/// <summary>
		/// The width, height and the other screen values are settable in this stub, while Unity's
		/// Screen.width and Screen.height are read-only and follow the real display.
		/// </summary>
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static bool fullScreen { get; set; } = true;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

		static Screen() { PlayerLoop.OnReset(() => { width = 1080; height = 1920; fullScreen = true; orientation = ScreenOrientation.Portrait; }); }
	}

	public sealed class SystemInfo
	{
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "StandIn Phone"; } }
		public static string operatingSystem { get { return "Android OS 9 / API-28 (" + Environment.OSVersion + ")"; } }
		/// <summary>
		/// The identifier here is an MD5 hash of the machine name and user name, not the device's
		/// own identifier as in Unity, so it changes with the user.
		/// </summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (var md5 = System.Security.Cryptography.MD5.Create())
					return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).Replace("-", "").ToLowerInvariant();
			}
		}
		/// <summary>
		/// This is always full in this stub, whereas Unity reports the device's actual battery
		/// level, or -1 where it is unknown.
		/// </summary>
		public static float batteryLevel { get { return 1f; } }
		public static BatteryStatus batteryStatus { get { return BatteryStatus.Full; } }
	}
}
