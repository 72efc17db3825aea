// Stand-in for the EasyAR SDK (Unity plug-in): engine, camera, tracker and target base
// behaviours. There is no camera here, so the tracker finds no target by itself: a caller (host or
// test) raises a target found or lost with RaiseTargetFound / RaiseTargetLost, and the behaviours'
// found and lost handlers run as they would on a real scan.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EasyAR
{
	/// <summary>The native engine; there is no camera or tracking thread to start, pause or stop here.</summary>
	public static class Engine
	{
		/// <summary>The licence check: this stand-in refuses every key.</summary>
		public static bool Initialize(string licenseKey)
		{
			return false;
		}

		public static void Pause() { }

		public static void Resume() { }

		public static void OnApplicationQuit() { }
	}

	/// <summary>Where a target image is read from.</summary>
	public enum StorageType
	{
		/// <summary>The path is used as it is.</summary>
		Absolute = 2,
	}

	/// <summary>A trackable target.</summary>
	public class Target
	{
		static int lastId;

		public Target(string name)
		{
			Id = ++lastId;
			Name = name;
		}

		public int Id { get; private set; }

		public string Name { get; private set; }
	}

	/// <summary>A target described by an image.</summary>
	public class ImageTarget : Target
	{
		public ImageTarget(string name, string path) : base(name)
		{
			Path = path;
		}

		public string Path { get; private set; }
	}

	/// <summary>The AR camera; with no camera, no text (QR code) is read, so TextMessage is never raised.</summary>
	public class ARCameraBaseBehaviour : MonoBehaviour
	{
		public event Action<ARCameraBaseBehaviour, string> TextMessage { add { } remove { } }
	}

	/// <summary>Base of every target behaviour; raises TargetFound and TargetLost.</summary>
	public abstract class TargetAbstractBehaviour : MonoBehaviour
	{
		public event Action<TargetAbstractBehaviour> TargetFound;
		public event Action<TargetAbstractBehaviour> TargetLost;

		public Target Target { get; protected set; }

		protected virtual void Awake() { }

		protected virtual void Start() { }

		protected virtual void Update() { }

		/// <summary>Stand-in for the camera recognising this target.</summary>
		public void RaiseTargetFound()
		{
			if (TargetFound != null)
			{
				TargetFound(this);
			}
		}

		/// <summary>Stand-in for the camera losing this target.</summary>
		public void RaiseTargetLost()
		{
			if (TargetLost != null)
			{
				TargetLost(this);
			}
		}
	}

	/// <summary>An image target; set up with an image, then bound to a tracker.</summary>
	public class ImageTargetBaseBehaviour : TargetAbstractBehaviour
	{
		public event Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool> TargetLoad;
		public event Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool> TargetUnload;

		ImageTrackerBaseBehaviour boundTracker;

		/// <summary>Describes the target by an image file; it loads once bound to a tracker.</summary>
		public bool SetupWithImage(string path, StorageType storageType, string name)
		{
			Target = new ImageTarget(name, path);
			Load();
			return true;
		}

		/// <summary>Moves the target to the tracker; it loads once set up with an image.</summary>
		public bool Bind(ImageTrackerBaseBehaviour tracker)
		{
			if (boundTracker != null)
			{
				boundTracker.targets.Remove(this);
				if (TargetUnload != null)
				{
					TargetUnload(this, boundTracker, true);
				}
			}
			boundTracker = tracker;
			Load();
			return true;
		}

		/// <summary>Adds a set-up target to its tracker; TargetLoad tells whether the image could be read.</summary>
		void Load()
		{
			if (boundTracker == null || Target == null)
			{
				return;
			}
			if (!boundTracker.targets.Contains(this))
			{
				boundTracker.targets.Add(this);
			}
			if (TargetLoad != null)
			{
				TargetLoad(this, boundTracker, File.Exists(((ImageTarget)Target).Path));
			}
		}
	}

	/// <summary>Tracks the image targets bound to it.</summary>
	public class ImageTrackerBaseBehaviour : MonoBehaviour
	{
		internal readonly List<ImageTargetBaseBehaviour> targets = new List<ImageTargetBaseBehaviour>();

		/// <summary>Stand-in: the camera sees the bound target of this name. False if none is bound.</summary>
		public bool RaiseTargetFound(string targetName)
		{
			ImageTargetBaseBehaviour target = targets.Find(t => t.Target != null && t.Target.Name == targetName);
			if (target == null)
			{
				return false;
			}
			target.RaiseTargetFound();
			return true;
		}

		/// <summary>Stand-in: the camera loses the bound target of this name. False if none is bound.</summary>
		public bool RaiseTargetLost(string targetName)
		{
			ImageTargetBaseBehaviour target = targets.Find(t => t.Target != null && t.Target.Name == targetName);
			if (target == null)
			{
				return false;
			}
			target.RaiseTargetLost();
			return true;
		}
	}

	/// <summary>The image target script the scene uses; its found, lost and text handlers are the ones to override.</summary>
	public class ImageTargetBehaviour : ImageTargetBaseBehaviour
	{
		protected override void Awake()
		{
			base.Awake();
			TargetFound += OnTargetFound;
			TargetLost += OnTargetLost;
		}

		protected override void Start()
		{
			base.Start();
			foreach (ARCameraBaseBehaviour camera in FindObjectsOfType<ARCameraBaseBehaviour>())
			{
				camera.TextMessage += OnTextMessage;
			}
		}

		protected virtual void OnTargetFound(TargetAbstractBehaviour behaviour) { }

		protected virtual void OnTargetLost(TargetAbstractBehaviour behaviour) { }

		protected virtual void OnTextMessage(ARCameraBaseBehaviour camera, string text) { }
	}

	public class CameraDeviceBaseBehaviour : MonoBehaviour { }

	public class ARSceneBaseBehaviour : MonoBehaviour { }

	public class ARSceneTrackerBaseBehaviour : MonoBehaviour { }

	public class CloudRecognizerBaseBehaviour : MonoBehaviour { }

	public class ObjectTargetBaseBehaviour : TargetAbstractBehaviour { }

	public class ObjectTrackerBaseBehaviour : MonoBehaviour { }

	public class QRCodeScannerBaseBehaviour : MonoBehaviour { }

	public class RealityPlaneBaseBehaviour : MonoBehaviour { }

	public class RecorderBaseBehaviour : MonoBehaviour { }

	public class RenderCameraBaseBehaviour : MonoBehaviour { }

	public class VideoPlayerBaseBehaviour : MonoBehaviour { }
}
