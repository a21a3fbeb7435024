/*
 * A theme button in the adventure window that tracks two things: whether the player owns the theme
 * and whether every challenge of the theme is done. It shows a lock image unless both hold, and
 * sends a press to the challenge window, the buy window or a level load. Awake subscribes to the
 * loading events and finds the adventure window. Init must run after the theme field is set; it
 * loads images, subscribes to change events and computes both flags. Handlers recompute flags and
 * call UpdateGUI, and OnDestroy removes the listeners by the same event names.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SLAdventureButton : MonoBehaviour {
	public Theme theme;
	/// <summary>
	/// Set true in Init (stored "true", cost 0, or Android/Windows player) and by OnOwnsTheme;
	/// nothing here sets it back to false.
	/// </summary>
	private bool ownsTheme = false;
	/// <summary>
	/// True only when every challenge id is in the completed set; a theme with an empty challenge
	/// array counts as completed.
	/// </summary>
	private bool completedAllChallenges = false;

	public Button button;
	/// <summary>
	/// Filled by OnLoadPreview; until that download arrives it is null, and the window openers pass
	/// it on as it is.
	/// </summary>
	private Sprite backgroundSprite = null;
	public Image iconImage;
	public Image lockImage;
	public Image timeImage;
	public Image movesImage;
	public Image bannerImage;
	public Image goldenLeafesImage;
	public Image greenLeafLeftImage;
	public Image greenLeafRightImage;
	public Image starArrayImage;
	private SLAdventure adventure = null;

	public void Awake() {
		USEventManager.StartListening("LoadingLevel", OnLoadingLevel);
		USEventManager.StartListening("LevelLoaded", OnLevelLoaded);
		// Found by name, so an object called "Adventure Window" carrying SLAdventure must exist
		// when this button wakes.
		adventure = GameObject.Find("Adventure Window").GetComponent<SLAdventure>();
	}

	void OnDestroy() {
		USEventManager.StopListening("LoadingLevel", OnLoadingLevel);
		USEventManager.StopListening("LevelLoaded", OnLevelLoaded);
		// Names are built the same way as in Init so each removal matches its subscription.
		USEventManager.StopListening("DataChanged_OwnsTheme_" + this.theme.id, OnOwnsTheme);
		foreach (Challenge c in this.theme.challenges) {
			USEventManager.StopListening("DataChanged_CompletedChallenge_" + c.id, OnCompletedChallenge);
		}
	}

	void OnLoadingLevel()
	{
		// Between the LoadingLevel and LevelLoaded events the button can't be pressed.
		this.button.interactable = false;
	}

	void OnLevelLoaded()
	{
		this.button.interactable = true;
	}

	public void Init() {

		// download preview for each button and set into thumbnail
		USData.instance.LoadStaticImage(string.Format("previews/{0}_preview.png", this.theme.id), this.OnLoadPreview);

		// download icon for each button
		USData.instance.LoadStaticImage(string.Format("previews/{0}_icon.png", this.theme.id), this.OnLoadIcon);

		// whether we own this theme or not:
		USEventManager.StartListening("DataChanged_OwnsTheme_" + this.theme.id, OnOwnsTheme);
		// When USData knows this id, the serialized theme is swapped for the shared copy;
		// otherwise ownership stays false unless the platform check below sets it.
		if (USData.instance.themes.ContainsKey(this.theme.id))
		{
			this.theme = USData.instance.themes[this.theme.id];
			// Either a stored value of exactly "true" or a cost of 0 counts as owned, so free
			// themes need no purchase.
			if (USData.instance.GetValue("OwnsTheme_" + this.theme.id) == "true" || this.theme.cost == 0)
			{
				this.ownsTheme = true;
			}
		}

		// On Android and Windows player builds every theme counts as owned, whatever is stored.
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsPlayer)
		{
			this.ownsTheme = true;
		}

		// treasure chest icon whether we have finished completing all challenges or not:
		this.completedAllChallenges = true;
		foreach (Challenge c in this.theme.challenges) {
			if (!USData.instance.completedChallenges.Contains(c.id))
			{
				// Only open challenges get a listener; any one firing makes OnCompletedChallenge
				// rescan the whole list.
				USEventManager.StartListening("DataChanged_CompletedChallenge_" + c.id, OnCompletedChallenge);
				this.completedAllChallenges = false; // not done them all
			}
		}

		UpdateGUI(); // update lock etc.

	}

	/// <summary>
	/// The event carries no id, so every challenge is checked again rather than just the one that
	/// fired.
	/// </summary>
	void OnCompletedChallenge()
	{
		// go through challenges and check whether all are now true
		this.completedAllChallenges = true;
		foreach (Challenge c in this.theme.challenges)
		{
			if (!USData.instance.completedChallenges.Contains(c.id))
			{
				this.completedAllChallenges = false; // not done them all
			}
		}

		UpdateGUI(); // update lock etc.
	}

	public void OpenBuyThemeWindow()
	{
		SLBuyThemeWindow win = USManager.instance.uiBuyThemeWindow;
		win.theme = this.theme;
		win.nameText.text = this.theme.name;
		win.iconImage.sprite = this.iconImage.sprite;
		win.backgroundImage.sprite = this.backgroundSprite;
		win.gameObject.SetActive(true);
	}

	public void OpenChallengeWindow()
	{
		SLChallengeWindow win = USManager.instance.uiChallengeWindow;
		win.theme = this.theme;
		win.nameText.text = this.theme.name;
		win.iconImage.sprite = this.iconImage.sprite;
		win.backgroundImage.sprite = this.backgroundSprite;
		win.Show();
	}

	void OnOwnsTheme()
	{
		Debug.Log("Got on owns theme " + this.theme.id);

		this.ownsTheme = true;

		UpdateGUI();
	}

	void UpdateGUI()
	{
		Debug.Log("Owns theme " + this.theme.id + "=" + this.ownsTheme);

		// The lock shows if either condition fails; for example, an owned theme with one open
		// challenge still shows it.
		this.lockImage.gameObject.SetActive(
			(!this.completedAllChallenges || !this.ownsTheme)
		);
	}

	void OnLoadPreview(Sprite sprite)
	{
		backgroundSprite = sprite;
	}

	void OnLoadIcon(Sprite sprite)
	{
		// The icon download can finish after this button is gone, so the callback stops if the
		// Image is destroyed.
		if (this.iconImage.IsDestroyed()) return;

		this.iconImage.sprite = sprite;
		this.iconImage.gameObject.SetActive(true);
	}

	/// <summary>
	/// Challenges come before ownership: an unowned theme with open challenges opens the challenge
	/// window, not the buy window.
	/// </summary>
	public void PlayTheme()
	{
		if (!this.completedAllChallenges)
		{
			this.OpenChallengeWindow();
			return;
		}

		// unlocked?
		if (!this.ownsTheme)
		{
			// popup buy window instead
			this.OpenBuyThemeWindow();
		} else
		{
			// On WebGL the scene is loaded through SLLoadScenes with progress shown in the
			// adventure window; other platforms pass the level name straight to USManager.
			if (Application.platform == RuntimePlatform.WebGLPlayer)
			{
				// show progress
				adventure.loader.SetActive(true);
				adventure.loadingText.gameObject.SetActive(true);
				adventure.loadingText.text = "0%";

				SLLoadScenes.instance.LoadLevel(
					"themes/" + theme.scene,
					theme.levelName,
					OnProgress,
					OnDone,
					false
				);

			}
			else
			{
				USManager.instance.LoadTheme(theme.levelName);
			}
		}
	}

	/// <summary>
	/// Progress is cut to a whole percent, e.g. 0.457 becomes 45 and shows "45%".
	/// </summary>
	void OnProgress(float progress)
	{
		//로딩창 보여주기.
		adventure.loadingText.text = ((int)(progress * 100)) + "%";
		Debug.Log("Downloading scene=[" + theme.scene + "], levelName=[" + theme.levelName + "] " + (int)(progress * 100) + "% complete" );
	}

	void OnDone()
	{
		// Loader, text and the whole adventure window are hidden before the game restarts.
		adventure.loader.SetActive(false);
		adventure.loadingText.gameObject.SetActive(false);
		adventure.gameObject.SetActive(false);
		Debug.Log("Downloading scene=[" + theme.scene + "], levelName=[" + theme.levelName + "] Done.");

		// 테마 스테이지 로드.
		USManager.instance.Restart();

	}

}
