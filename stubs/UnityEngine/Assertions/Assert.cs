// Stand-in for Unity's UnityEngine.Assertions. (The app's files only name the namespace.) A failed
// assertion is logged as an error, or thrown when raiseExceptions is set, as in Unity.
using System;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
	}

	public static class Assert
	{
		public static bool raiseExceptions = false;

		public static void IsTrue(bool condition) { IsTrue(condition, null); }
		public static void IsTrue(bool condition, string message)
		{
			if (condition) return;
			var e = new AssertionException("Value was False", message);
			if (raiseExceptions) throw e;
			Debug.LogException(e);
		}
	}
}
