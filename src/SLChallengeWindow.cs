using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists a theme's challenges, each marked done or open.
/// </summary>
public class SLChallengeWindow : MonoBehaviour {

	public Image iconImage;
	public Image backgroundImage;
	public Text nameText;
	public Text challengesText;
	public Theme theme;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	// Written each frame, so challenges that a refresh brings back done show at once.
	void Update()
	{
		string lines = string.Empty;
		foreach (Challenge c in this.theme.challenges)
		{
			bool done = USData.instance.completedChallenges.Contains(c.id);
			lines += (done ? "[x] " : "[ ] ") + c.description + "\n";
		}
		challengesText.text = lines;
	}

}
