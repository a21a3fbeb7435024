using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the latest "error" or "info" message in the Text on the same object.
/// </summary>
public class USMessageAware : MonoBehaviour {

	void Awake () {
		USEventManager.StartListening ("error", OnMessage);
		USEventManager.StartListening ("info", OnMessage);
	}

	void OnDestroy () {
		USEventManager.StopListening ("error", OnMessage);
		USEventManager.StopListening ("info", OnMessage);
	}

	private void OnMessage (object message) {
		GetComponent<Text> ().text = "" + message;
	}
}
