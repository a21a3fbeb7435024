/*
 * Rebuilds the score table each time TopScoresLoaded fires with a ScoresDto; Start asks USData for
 * the scores.
 */
using UnityEngine;

public class USStats : MonoBehaviour {
	public static USStats instance;

	public SLScoreEntry entryPrefab;
	public Color evenRowColor;
	public Color oddRowColor;

	void Awake () {
		if (instance == null)
			instance = this;
		USEventManager.StartListening("TopScoresLoaded", OnTopScoresLoaded);
	}

	void Start(){
		USData.instance.GetTopScores();
	}
	
	/// <summary>
	/// Unity destroys the old entries at the end of the frame. The new rows alternate colours:
	/// index 0 gets evenRowColor, index 1 oddRowColor, and so on.
	/// </summary>
	void OnTopScoresLoaded(object dto){
		SLScoreEntry[] existing = GetComponentsInChildren<SLScoreEntry>();
		foreach(SLScoreEntry slse in existing){
			print("DESTROY");
			Destroy(slse.gameObject);
		}
		ScoresDto scoresDto = (ScoresDto)dto;
		int i = 0;
		foreach(ScoreDto scoreDto in scoresDto.scores){
			SLScoreEntry entry = Instantiate(entryPrefab);
			entry.transform.parent = this.transform;
			entry.transform.localScale = new Vector3(1,1,1);
			entry.transform.localPosition = Vector3.zero;
			entry.UpdateLabels(scoreDto);
			entry.GetComponent<UnityEngine.UI.Image>().color = (i % 2 == 0 ? evenRowColor : oddRowColor);
			i++;
		}
	}
}
