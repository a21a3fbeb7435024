using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the top scores; the Image on the same object takes the row colour.
/// </summary>
public class SLScoreEntry : MonoBehaviour {
	public Text scoreText;
	public Text movesText;
	public Text timeText;

	public void UpdateLabels(ScoreDto score){
		scoreText.text = score.finalScore.ToString();
		movesText.text = score.moves.ToString();
		timeText.text = string.Format("{0}:{1:00}", score.time / 60, score.time % 60);
	}
}
