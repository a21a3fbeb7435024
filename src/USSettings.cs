/*
 * Holds the player's options. Awake reads them from PlayerPrefs, with three-card play off and the
 * other options on by default, and sets the toggles to match. Each setter stores its value and
 * saves PlayerPrefs at once. Music and sound feed the audio mixer. Three-card mode hides the undo
 * buttons and fires ThreeCardSettingChanged, which USManager answers with Restart. Info bubbles
 * switch the noobGos objects.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using Facebook.Unity;

public class USSettings : MonoBehaviour {
	public static USSettings instance;
	public GameObject[] undoButtons;
	public Toggle toggleMusic;
	public Toggle toggleSound;
	public Toggle toggle3Card;
	public Toggle toggleInfoBubbles;
	public Toggle toggleSingleTap;
	public GameObject threeLabel;

	public GameObject[] noobGos;

	private bool infoBubblesPref = true;
	private bool musicPref = true;
	private bool soundPref = true;
	private bool threeCardPref = true;
	private bool singleTapPref = true;

	public AudioMixer mixer;

	void Awake(){
		// Only the first instance to wake is kept as instance.
		if (instance == null)
			instance = this;
		infoBubblesPref = PlayerPrefs.GetInt("infoBubbles", 1) == 1;
		musicPref = PlayerPrefs.GetInt("music", 1) == 1;
		soundPref = PlayerPrefs.GetInt("sound", 1) == 1;
		threeCardPref = PlayerPrefs.GetInt("threeCard", 0) == 1;
		singleTapPref = PlayerPrefs.GetInt("singleTap", 1) == 1;
		if(toggleInfoBubbles != null) toggleInfoBubbles.isOn = infoBubblesPref;
		foreach(GameObject noobGo in noobGos) noobGo.SetActive(infoBubblesPref);
		if (toggleMusic != null) toggleMusic.isOn = musicPref;
		if (toggleSound != null) toggleSound.isOn = soundPref;
		if (toggle3Card != null){
			toggle3Card.isOn = threeCardPref;
			// threeLabel is set in both branches, so it must be assigned even when toggle3Card is
			// not.
			threeLabel.SetActive(threeCardPref);
		}else{
			threeLabel.SetActive(false);
		}
		if (toggleSingleTap != null) toggleSingleTap.isOn = singleTapPref;
	}

	/// <summary>
	/// The mixer parameters "Music" and "Sound Effects" get -17 and 0 when on and -80 when off.
	/// </summary>
	void SetMixerLevels(){
		if (mixer == null) return;
		mixer.SetFloat("Music", musicPref ? -17 : -80);
		mixer.SetFloat("Sound Effects", soundPref ? 0 : -80);
	}

	void UpdateUndoButtons(){
		foreach(GameObject undoButton in undoButtons){
			undoButton.SetActive(!threeCard);
		}
	}

	void Start(){
		SetMixerLevels();
		UpdateUndoButtons();

	}
	public bool music{
		set {
			musicPref = value;
			SetMixerLevels();
			PlayerPrefs.SetInt("music", value ? 1 : 0);
			PlayerPrefs.Save();
		}
		get{
			return musicPref;
		}
	}

	public bool sound{
		get{
			return soundPref;
		}
		set {
			soundPref = value;
			SetMixerLevels();
			PlayerPrefs.SetInt("sound", value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	public bool threeCard{
		get{
			return threeCardPref;
		}
		set {
			//has changed?
			bool inform = threeCardPref != value;
			threeCardPref = value;
			PlayerPrefs.SetInt("threeCard", value ? 1 : 0);
			PlayerPrefs.Save();
			threeLabel.SetActive(threeCardPref);
			UpdateUndoButtons();
			if (inform){
				USEventManager.TriggerEvent("ThreeCardSettingChanged");
			}
		}
	}

	public bool infoBubbles{
		get{
			return infoBubblesPref;
		}
		set {
			bool inform = infoBubblesPref != value;
			infoBubblesPref = value;
			PlayerPrefs.SetInt("infoBubbles", value ? 1 : 0);
			PlayerPrefs.Save();
			foreach(GameObject noobGo in noobGos) noobGo.SetActive(value);
		}
	}

	public bool singleTap{
		get{
			return singleTapPref;
		}
		set {
			//has changed?
			bool inform = singleTapPref != value;
			singleTapPref = value;
			PlayerPrefs.SetInt("singleTap", value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
}
