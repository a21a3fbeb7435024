/*
 * Shows a call-to-action panel with ticks for inviting friends and reviewing on the Play Store,
 * plus a profile picture. Start loads the picture and subscribes CheckData to both completion
 * events. It shows the invite button only for Facebook users and the store button only on Android,
 * then runs CheckData once. Once both stored values read "true", Ask Later gives way to Thank You.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLCallToAction : MonoBehaviour {

	public Sprite tickOff;
	public Sprite tickOn;
	public Image lanvanixPritemexPP;
	public Image tickReviewedOnPlayStore;
	public Image tickInvitedFriends;

	public Button askLater;
	public Button thankYou;
	public Button btnPlayStore;
	public Button btnFBInvite;

	void Awake() {

	}

	void Start () {
		USData.instance.LoadFBProfilePic("100000000000000", OnProfilePicLoaded);  // user required by google play for Invite window

		USEventManager.StartListening("DataChanged_CompletedCallToAction_FB_ANDROID_APP_INVITE", CheckData);
		USEventManager.StartListening("DataChanged_CompletedCallToAction_PLAY_STORE_REVIEW", CheckData);


		this.btnFBInvite.gameObject.SetActive(USData.instance.IsFBUser());
		this.btnPlayStore.gameObject.SetActive(Application.platform == RuntimePlatform.Android);

		CheckData();
	}

	/// <summary>
	/// Ticks only ever switch on, never back to tickOff; triggerFinished stays true only if both
	/// checks pass.
	/// </summary>
	void CheckData() {

		// update stars view of user info
		bool triggerFinished = true;
		if (USData.instance.GetValue("CompletedCallToAction_FB_ANDROID_APP_INVITE") == "true")
		{
			this.tickInvitedFriends.sprite = tickOn;
		} else
		{
			triggerFinished = false;
		}


        if (USData.instance.GetValue("CompletedCallToAction_PLAY_STORE_REVIEW") == "true")
		{
			this.tickReviewedOnPlayStore.sprite = tickOn;
		} else
		{
			triggerFinished = false;
		}

		if (triggerFinished)
		{
			// don't show Ask Later button and show Thank you instead
			this.askLater.gameObject.SetActive(false);
			this.thankYou.gameObject.SetActive(true);
		}

	}

	void OnProfilePicLoaded(Sprite sprite) {
		// The picture can arrive after the panel is destroyed, so the sprite is set only while the
		// Image still exists.
		if (!this.lanvanixPritemexPP.IsDestroyed())
		{
			this.lanvanixPritemexPP.sprite = sprite;
		}
	}

}
