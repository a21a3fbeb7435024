using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of a leaderboard; the Image on the same object takes the row colour.
/// </summary>
public class SLLeaderboardEntry : MonoBehaviour {
	public Text rankText;
	public Text nicknameText;
	public Text scoreText;

	public void UpdateLabels(LeaderboardEntryDto entry){
		rankText.text = entry.rank.ToString();
		nicknameText.text = entry.nickname;
		scoreText.text = entry.score.ToString();
	}
}
