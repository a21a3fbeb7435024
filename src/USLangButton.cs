/*
 * On click, switches the language in USi18n, stores it through USData, then hides the language
 * window.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class USLangButton : MonoBehaviour {
	public GameObject langWindow;
	public string lang;
	void Awake(){
		GetComponentInChildren<Button>().onClick.AddListener(OnClick);
	}

	void OnClick(){
		USi18n.instance.SetLang(lang);
		USData.instance.UpdateUserLang(lang);

		langWindow.SetActive(false);
	}
}
