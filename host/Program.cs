// The start: does Unity's part of loading the scene. It makes the canvas, the blank UI root and
// CameraGroup, adds RabbitMain in local mode, runs the player loop and feeds it the input lines.
using System;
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
			return main;
		}

		public static void Main(string[] args)
		{
			Start();
			PlayerLoop.RunFor(2f);
			string line;
			while ((line = Console.ReadLine()) != null && TouchScreen.Execute(line, Console.Out))
			{
			}
		}
	}
}
