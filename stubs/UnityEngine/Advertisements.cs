// Stand-in for Unity Ads (an ad service, not rebuilt): always initialized, ready unless a test sets
// standInReady to false; Show only logs.
namespace UnityEngine.Advertisements {
	public static class Advertisement {
		public static bool standInReady = true;
		public static bool isInitialized { get { return true; } }
		public static bool IsReady() { return standInReady; }
		public static void Show() { Debug.Log("Advertisement shown"); }
	}
}
