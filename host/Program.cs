// The start: does Unity's part of loading the scene. It makes the canvas, the blank UI root,
// CameraGroup and Clones, adds RabbitMain in local mode, runs the player loop and feeds it the input
// lines: those of the device's camera, gallery and the plug-ins' views here, the others to the touch screen.
using System;
using System.IO;
using EasyAR;
using ObvaZa;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
	public static class Program
	{
		public static RabbitMain Start()
		{
			var canvas = new GameObject("Canvas", typeof(Canvas), typeof(CanvasScaler));
			canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 1920);
			canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
			var root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI"), canvas.transform);
			root.name = "UI";
			new GameObject("EventSystem", typeof(EventSystem), typeof(ShareSDKMger));
			var main = new GameObject("Main").AddComponent<RabbitMain>();
			main.mode = BralaDor.ProjectMode.Local;
			main.canvas = canvas.GetComponent<Canvas>();
			main.root = root.transform;
			main.CameraGroup = new GameObject("CameraGroup");
			var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
			camera.transform.SetParent(main.CameraGroup.transform);
			new GameObject("Clones");
			return main;
		}

		/// <summary>
		/// Runs one input line, writing problems to output; false on quit. <c>camera TEXT</c> (the camera
		/// sees a QR code of TEXT), <c>target NAME</c> and <c>lost NAME</c> (the AR camera finds or loses the
		/// image target NAME), <c>page URL</c> (a tap on a link of the shown web page, which goes to URL),
		/// <c>photo FILE</c> (the picture FILE picked in the open gallery); other lines go to TouchScreen.
		/// </summary>
		public static bool Execute(string line, TextWriter output)
		{
			string text = (line ?? "").Trim();
			int space = text.IndexOf(' ');
			string cmd = (space < 0 ? text : text.Substring(0, space)).ToLowerInvariant();
			string arg = space < 0 ? "" : text.Substring(space + 1).Trim();
			string usage = Array.Find(DeviceLines, u => u.StartsWith(cmd + " "));
			if (usage == null) return TouchScreen.Execute(line, output);
			if (arg.Length == 0) { output.WriteLine(usage.Replace(" ", ": expected ")); return true; }
			switch (cmd)
			{
				case "camera":
					var matrix = new ZXing.QrCode.QRCodeWriter().encode(arg, ZXing.BarcodeFormat.QR_CODE, 300, 300);
					var pixels = new Color32[300 * 300];
					for (int i = 0; i < pixels.Length; i++)
						pixels[i] = matrix[i % 300, 299 - i / 300] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
					WebCamTexture.SetFrame(pixels, 300, 300);
					break;
				case "target":
				case "lost":
					var tracker = UnityEngine.Object.FindObjectOfType<ImageTrackerBaseBehaviour>();
					if (tracker == null) { output.WriteLine(cmd + ": the AR camera is not on"); return true; }
					if (cmd == "lost")
					{
						if (!tracker.RaiseTargetLost(arg)) output.WriteLine("lost: no target " + arg + " is tracked");
					}
					else if (!tracker.RaiseTargetFound(arg))
					{
						// The scene's target images are missing art: its image target takes the one the camera sees.
						var target = UnityEngine.Object.FindObjectOfType<ImageTargetBaseBehaviour>();
						target.SetupWithImage(arg, StorageType.Absolute, arg);
						target.Bind(tracker);
						tracker.RaiseTargetFound(arg);
					}
					break;
				case "page":
					var web = Array.Find(UnityEngine.Object.FindObjectsOfType<UniWebView>(), v => v.Shown);
					if (web == null) { output.WriteLine("page: no web page is shown"); return true; }
					web.SendPageMessage(arg);
					break;
				case "photo":
					if (!File.Exists(arg)) output.WriteLine("photo: no file " + arg);
					else if (!DevMger.ins.OnPhotoPicked(Path.GetFullPath(arg))) output.WriteLine("photo: the gallery is not open");
					break;
			}
			for (int i = 0; i < TouchScreen.FramesAfterCommand; i++) PlayerLoop.Frame();
			return true;
		}

		static readonly string[] DeviceLines = { "camera TEXT", "target NAME", "lost NAME", "page URL", "photo FILE" };

		public static void Main(string[] args)
		{
			Start();
			PlayerLoop.RunFor(2f);
			string line;
			while ((line = Console.ReadLine()) != null && Execute(line, Console.Out))
			{
			}
		}
	}
}
