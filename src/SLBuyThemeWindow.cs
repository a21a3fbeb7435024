/*
 * Holds the theme chosen by SLAdventureButton; BuyTheme buys it through USData and hides the
 * window.
 */
using UnityEngine.UI;
using UnityEngine;

public class SLBuyThemeWindow : MonoBehaviour {

	public Image iconImage;
	public Image backgroundImage;
	public Text nameText;
	public Theme theme;

	public void BuyTheme()
	{
		USData.instance.BuyTheme(this.theme.id);
		gameObject.SetActive(false);
	}

}
