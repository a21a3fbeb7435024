/*
 * Reads the Unity Cloud Build manifest from Resources in Start and, when the file is found, writes
 * the build target name and build number into the Text component on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManifestInfoText : MonoBehaviour {
	[System.Serializable]
	public class UnityCloudBuildManifestData {
		public string scmCommitId;
		public string scmBranch;
		public string buildNumber;
		public string buildStartTime;
		public string projectId;
		public string bundleId;
		public string unityVersion;
		public string xcodeVersion;
		public string cloudBuildTargetName;
	}

	// Loads the JSON file from Resources and overrides the text by formatting it
	void Start()
	{
		TextAsset manifestFile = (TextAsset)Resources.Load("UnityCloudBuildManifest.json");
		if (manifestFile != null)
		{
			UnityCloudBuildManifestData manifest = JsonUtility.FromJson<UnityCloudBuildManifestData>(manifestFile.text);
			// For example, target name "iOS" and build number "42" show as "iOS v42". A field
			// missing from the JSON stays null and prints as nothing.
			gameObject.GetComponent<Text>().text = string.Format("{0} v{1}", manifest.cloudBuildTargetName, manifest.buildNumber);
		}
	}
}
