// Stand-in for Unity Ads (an ad service, not rebuilt): always initialized and ready; Show only logs.
namespace UnityEngine.Advertisements {
	public static class Advertisement {
		public static bool isInitialized { get { return true; } }
		public static bool IsReady() { return true; }
		public static void Show() { Debug.Log("Advertisement shown"); }
	}
}
