/*
 * Builds one language button per USi18n language pack at Start, giving each its code, its flag
 * sprite, its display name and the window it hides when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class USLangPanel : MonoBehaviour {
	public GameObject langWindow;
	public USLangButton langButtonPrefab;

	// Use this for initialization
	void Start () {
		var langs = USi18n.instance.langs;

		foreach (LangPack lp in langs) {
			
			USLangButton button = Instantiate (langButtonPrefab);
			button.langWindow = langWindow;
			button.lang = lp.code;
			button.transform.parent = this.transform;
			button.transform.localScale = new Vector3(1,1,1);

			Sprite flag;
			// A code with no flag leaves the sprite null.
			USi18n.instance.flags.TryGetValue (lp.code, out flag);
			

			button.GetComponentInChildren<Button> ().GetComponent<Image> ().sprite = flag;
			button.GetComponentInChildren<Text>().text = USi18n.instance.GetLangLiteral(lp.code);

		}
	}

}
