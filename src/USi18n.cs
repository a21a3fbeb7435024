/*
 * Loads language metadata from a bundled JSON resource and per-language key=value text files,
 * keeps the current language's strings in a lookup and shows the matching flag on a button. The
 * static accessor finds the scene component and runs Init on first access. Init registers the
 * flags and packs, then applies the saved language through SetLang. SetLang reloads the strings
 * and raises "LangChanged".
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class USi18n : MonoBehaviour {

	public Button langSettingFlag;
	public LangPack[] langs;
	public IDictionary<string,LangPack> langPackLookup;

	public Sprite en;
	public Sprite fr;
	public Sprite cs;
	public Sprite sk;
	public Sprite es;
	public Sprite de;
	public Sprite ru;
	public Sprite pt;

	private static USi18n _instance;

	public string lang = "en";
		
	private Dictionary<string,string> strings = new Dictionary<string,string>();

	public Dictionary<string, Sprite> flags = new Dictionary<string, Sprite>();

	public static USi18n instance
	{
		get{
			if(!_instance){
				
				_instance = FindObjectOfType(typeof(USi18n)) as USi18n;

				if (!_instance)
				{
					Debug.LogError("There needs to be one active US18n script on a GameObject in your scene.");
				}
				else
				{
					_instance.Init();
				}
			}

			return _instance;
		}
	}

	void Init () {

		flags.Add("en",en);
		flags.Add("fr",fr);
		flags.Add("es",es);
		flags.Add("cs",cs);
		flags.Add("sk",sk);
		flags.Add("de",de);
		flags.Add("ru",ru);
		flags.Add("pt",pt);

		TextAsset jsonFile = Resources.Load("i18n/packs") as TextAsset;
		LangPackDto packs = JsonUtility.FromJson<LangPackDto>(jsonFile.text);
		langs = packs.langs;
		langPackLookup = new Dictionary<string, LangPack>();
		foreach( LangPack pack in langs){
			langPackLookup [pack.code] = pack;
		}

		SetLang (USData.instance.GetValue ("lang"));
	}

	public string GetLangLiteral(string lang){
		return langPackLookup [lang].display;
	}

	public string GetValue(string key) {
		string value;
		// Keys are trimmed and lowercased, as in SetLang, so " Title" finds "title".
		strings.TryGetValue (key.Trim().ToLower(), out value);
		if (value == null) {
			throw new KeyNotFoundException("Failed to get key="+key+" for lang="+lang+" strings count="+strings.Count);
		}
		// Literal backslash-n sequences from the text files become real line breaks.
		return value.Replace("\\n", "\n");
	}

	public void SetLang (string lang) {
		this.lang = lang;
		USData.instance.SetValue ("lang", lang, true);

		// The language code must be one of the eight registered in Init, or this lookup throws.
		langSettingFlag.GetComponent<Image>().sprite = flags [lang];

		strings = new Dictionary<string,string> ();

		TextAsset jsonFile = Resources.Load("i18n/"+lang) as TextAsset;

		// Blank lines are dropped, and every remaining line needs an '=' because pair[1] is read
		// unchecked; for example "Title = Hello" is stored as "title" mapped to "Hello".
		string[] lines = jsonFile.text.Split (new string[]{"\n","\r\n"},StringSplitOptions.RemoveEmptyEntries);
		foreach( string line in lines) {
			string[] pair = line.Split(new char[]{'='});
			strings [pair [0].Trim().ToLower()] = pair [1].Trim();
		}
			
		USEventManager.TriggerEvent ("LangChanged");

	}
}
