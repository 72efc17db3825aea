// Stand-in for Unity's UnityEngine.Assertions. (The app's files only name the namespace.)
namespace UnityEngine.Assertions
{
	public static class Assert { }
}
