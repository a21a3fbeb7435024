/*
 * Fills the leaderboard list: LeaderboardLoading removes existing rows and shows the loading
 * image, and LeaderboardLoaded hides it and adds one row per entry in alternating colours.
 */
using UnityEngine;
using UnityEngine.UI;

public class USLeaderboard : MonoBehaviour {
	public static USLeaderboard instance;
	public SLLeaderboardEntry entryPrefab;
	public Image loadingImage;
	public Color evenRowColor, oddRowColor;

	void Awake(){
		// The first instance claims the static reference; later ones still listen but do not
		// replace it.
		if (instance == null){
			instance = this;
		}

		USEventManager.StartListening("LeaderboardLoading", OnLeaderboardLoading);
		USEventManager.StartListening("LeaderboardLoaded", OnLeaderboardLoaded);
	}

	void OnLeaderboardLoading(){
		var slentries = GetComponentsInChildren<SLLeaderboardEntry>();
		foreach (SLLeaderboardEntry s in slentries){
			Destroy(s.gameObject);
		}


		loadingImage.gameObject.SetActive(true);
	}

	/// <summary>
	/// Registered through the one-argument overload, so it runs only for TriggerEvent(name, arg)
	/// carrying a LeaderboardDto; rows 0, 2 and 4 get evenRowColor.
	/// </summary>
	void OnLeaderboardLoaded(object dto){
		loadingImage.gameObject.SetActive(false);
		LeaderboardDto leaderboard = (LeaderboardDto)dto;

		int counter = 0;

		foreach (LeaderboardEntryDto entry in leaderboard.entries){
			SLLeaderboardEntry lbe = Instantiate(entryPrefab);
			lbe.transform.parent = this.transform;
			lbe.transform.localScale = new Vector3(1,1,1);
			lbe.transform.localPosition = Vector3.zero;
			lbe.GetComponent<Image>().color = (counter % 2 == 0 ) ? evenRowColor : oddRowColor;
			lbe.UpdateLabels (entry);

			counter ++;
		}

	}
}
