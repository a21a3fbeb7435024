/*
 * Downloads a file from the static content, reports progress and then loads the named scene,
 * single or additive.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Fetches a theme from the static content, reporting progress from 0 to 1, then loads its level.
/// </summary>
public class SLLoadScenes : MonoBehaviour {
	public static SLLoadScenes instance;

	void Awake(){
		if (instance == null)
			instance = this;
	}

	public void LoadLevel(string path, string levelName, UnityAction<float> progress, UnityAction done, bool additive){
		StartCoroutine(LoadLevelCR(path, levelName, progress, done, additive));
	}

	IEnumerator LoadLevelCR(string path, string levelName, UnityAction<float> progress, UnityAction done, bool additive){
		UnityWebRequest www = UnityWebRequest.Get(SLServerInfo.instance.staticContent + path);
		UnityWebRequestAsyncOperation download = www.SendWebRequest();
		// Runs once per frame while the download is in progress, passing its fraction, for example
		// 0.4 when 40% has arrived.
		while (!download.isDone){
			progress(download.progress);
			yield return null;
		}
		// On failure the coroutine only logs the error and stops, so progress never reaches 1 and
		// done is never called.
		if (www.error != null){
			Debug.LogError("Failed to download " + path + " error=" + www.error);
			yield break;
		}
		progress(1f);
		yield return SceneManager.LoadSceneAsync(levelName, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
		done();
	}
}
