/*
 * Shows the string stored under key in a Text, or failing that an InputField, on the same object,
 * reading it at Start and again on each matching DataChanged_ event.
 */
using UnityEngine;
using UnityEngine.UI;

public class USDataAware : MonoBehaviour {

	public string key;

	void Start () {
		OnValueChanged ();
		USEventManager.StartListening("DataChanged_" + key, OnValueChanged);
	}

	void OnDestroy () {
		USEventManager.StopListening("DataChanged_" + key, OnValueChanged);
	}
	

	private void OnValueChanged () {
		string value = USData.instance.GetValue (key);


		Text txt = GetComponent<Text>();
		if (txt != null) {
			txt.text = value;
		}
		else {
			InputField inputField = GetComponent<InputField>();
			inputField.text = value;
		}
	}
}
