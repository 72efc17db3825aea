// Stand-in for Unity's UnityEngine.SceneManagement: the one scene the stand-in has, and its root objects.
// (The app's files only name the namespace; the touch screen finds the canvas through it.)
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get { return "Main"; } }
		public bool isLoaded { get { return true; } }

		/// <summary>The parentless GameObjects, in hierarchy order.</summary>
		public GameObject[] GetRootGameObjects()
		{
			var roots = new List<GameObject>();
			foreach (var go in PlayerLoop.SceneObjects())
				if (go && go.transform.parent == null) roots.Add(go);
			return roots.ToArray();
		}
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() { return new Scene(); }
	}
}
