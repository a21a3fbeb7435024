using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The adventure window: once the themes are loaded it starts its theme buttons.
/// </summary>
public class SLAdventure : MonoBehaviour {
	public GameObject loader;
	public Text loadingText;

	void Awake(){
		USEventManager.StartListening("ThemesLoaded", OnThemesLoaded);
	}

	void OnThemesLoaded(object themes){
		foreach (SLAdventureButton button in GetComponentsInChildren<SLAdventureButton>()){
			button.Init();
		}
	}
}
