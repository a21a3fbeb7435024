using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class USi18nAware : MonoBehaviour {

	// key will be set from the editor code passed in the string to the Text.text item for i18n localization
	public string key;

	// Use this for initialization
	void Start () {
		Text textComponent = GetComponent<Text>();
		// Throws KeyNotFoundException when the key is missing from the current pack.
		textComponent.text = USi18n.instance.GetValue(key);

		// Subscribes after the first fill, so each language change rewrites this text from the
		// same key.
		USEventManager.StartListening ("LangChanged", OnLangChanged); // subscribe to the msg

	}

	void OnDestroy(){
		USEventManager.StopListening ("LangChanged", OnLangChanged);
	}

	void OnLangChanged(){

		Text textComponent = GetComponent<Text>();
		textComponent.text = USi18n.instance.GetValue(key);

	}

}
