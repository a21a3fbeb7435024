using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Collections;

/// <summary>
/// Sends every server call with the user's token; a failed call, or a success handler that
/// throws, reaches the error callback.
/// </summary>
public class SLNetworkManager : MonoBehaviour {
	public static SLNetworkManager instance;

	void Awake(){
		if (instance == null)
			instance = this;
	}

	public void Send(UnityWebRequest www, UnityAction<DownloadHandler> success, UnityAction<UnityWebRequest, string, string, System.Exception> error){
		StartCoroutine(SendCR(www, success, error));
	}

	IEnumerator SendCR(UnityWebRequest www, UnityAction<DownloadHandler> success, UnityAction<UnityWebRequest, string, string, System.Exception> error){
		string token = USData.instance.GetValue("jwtToken");
		if (!string.IsNullOrEmpty(token))
			www.SetRequestHeader(USConstants.HTTP_HEADER_CLIENT_TOKEN, token);
		yield return www.SendWebRequest();

		if (www.error != null){
			error(www, www.error, www.GetResponseHeader(USConstants.HTTP_HEADER_ERROR), null);
			yield break;
		}
		try{
			success(www.downloadHandler);
		}catch(System.Exception ex){
			error(www, ex.Message, null, ex);
		}
	}
}
