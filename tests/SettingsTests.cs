/*
 * Checks that settings survive a restart, that every text key has a value in every language pack,
 * that picking a language changes the texts, and that the table is laid out for portrait and
 * landscape screens. The toggles are changed through the same clicks a player makes. The audio
 * levels are read from the mixer's exposed parameters, and the pile positions from their
 * transforms.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Settings kept across starts, the languages, and the layout of the table.</summary>
public class SettingsTests {
	/// <summary>
	/// The bool that GetFloat returns is ignored, so only the value written to level is returned.
	/// </summary>
	static float Mixer(string name) {
		float level;
		USSettings.instance.mixer.GetFloat(name, out level);
		return level;
	}

	[Fact]
	public void TogglesChangeTheSettingsAndAreKeptForTheNextStart() {
		string data = Play.NewData();
		Game game = Play.Dealt(data: data);
		Assert.Equal((-17f, 0f), (Mixer("Music"), Mixer("Sound Effects")));
		// Each toggle opens the settings, flips one switch and closes them again, so all four
		// change in one game.
		foreach (string toggle in new[] { "music toggle", "sound toggle", "three card toggle", "info bubbles toggle" }) Play.Toggle(game, toggle);
		Assert.Equal((-80f, -80f), (Mixer("Music"), Mixer("Sound Effects")));
		// Three-card draw redeals, so the test waits for the new deal with three cards on the
		// waste.
		Assert.True(game.Until(() => !USManager.instance.dealing && Game.Cards(Game.Pile("waste")).Count == 3));
		Assert.True(USSettings.instance.threeLabel.activeSelf);
		Assert.All(USSettings.instance.undoButtons, b => Assert.False(b.activeSelf));
		Assert.All(USSettings.instance.noobGos, b => Assert.False(b.activeSelf));

		game = Play.Start(data: data);
		// One frame lets the new game apply the saved settings before they are read.
		game.Frame();
		Assert.Equal((-80f, -80f), (Mixer("Music"), Mixer("Sound Effects")));
		Assert.False(USSettings.instance.toggleMusic.isOn);
		Assert.True(USSettings.instance.toggle3Card.isOn);
		Assert.True(USSettings.instance.threeLabel.activeSelf);
		Assert.False(USSettings.instance.toggleInfoBubbles.isOn);
		// The single tap toggle is left alone in this test and still reads on after the restart.
		Assert.True(USSettings.instance.toggleSingleTap.isOn);
	}

	[Fact]
	public void EveryKeyThatTheCodeAndTheSceneReadIsInEveryPack() {
		Play.Start();
		// The source folder is reached from the test build's output folder, four levels up.
		string src = Path.Combine(AppContext.BaseDirectory, "../../../../src");
		// Collects every key given as a string literal to USi18n.instance.GetValue in the source,
		// plus the key of each USi18nAware object in the scene.
		IEnumerable<string> keys = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
			.SelectMany(f => Regex.Matches(File.ReadAllText(f), "USi18n.instance.GetValue\\(\"([^\"]+)\"\\)").Select(m => m.Groups[1].Value))
			.Concat(Scene.canvas.GetComponentsInChildren<USi18nAware>().Select(t => t.key));
		// More than 20 keys are required, which shows that both the search and the scene actually
		// found keys.
		Assert.True(keys.Count() > 20);
		LangPackDto packs = JsonUtility.FromJson<LangPackDto>(((TextAsset)Resources.Load("i18n/packs")).text);
		Assert.Equal(new[] { "en", "fr", "cs", "sk", "es", "de", "ru", "pt" }, packs.langs.Select(l => l.code));
		foreach (LangPack pack in packs.langs) {
			string[] lines = ((TextAsset)Resources.Load("i18n/" + pack.code)).text.Split('\n');
			// Each key needs a line of the form key=value with a value that is not empty, in every
			// pack.
			Assert.All(keys, key => Assert.Contains(lines, l => l.StartsWith(key + "=") && l.Length > key.Length + 1));
		}
	}

	[Fact]
	public void PickingALanguageRewritesTheTextsKeepsItAndSendsIt() {
		Game game = Play.Start();
		Assert.True(game.Until(() => Play.Logged("Got player initialdata")));
		// One frame lets the language window build its buttons before they are read.
		game.Frame();
		Button[] buttons = USData.instance.uiLangWindow.GetComponentsInChildren<Button>();
		Assert.Equal(new[] { "English", "Français", "Čeština", "Slovenčina", "Español", "Deutsch", "Русский", "Português" }, buttons.Select(b => b.GetComponentInChildren<Text>().text));
		Assert.Equal("Flag cs", buttons[2].GetComponent<Image>().sprite.name);
		Text title = GameObject.Find("Themes Title").GetComponent<Text>();
		Assert.Equal("Themes", title.text);
		game.Do("click settings button");
		// The settings title is destroyed, so picking a language below must still work with one
		// translated object gone.
		UnityEngine.Object.Destroy(GameObject.Find("Settings Title"));
		game.Do("click close settings");

		game.Do("click Français");
		Assert.Equal("Thèmes", title.text);
		Assert.False(USData.instance.uiLangWindow.activeSelf);
		Assert.Equal("fr", PlayerPrefs.GetString("lang"));
		Assert.Equal("Flag fr", USi18n.instance.langSettingFlag.GetComponent<Image>().sprite.name);
		// The chosen language is also sent to the server.
		Assert.True(game.Until(() => Play.Logged("Set lang response from backend fr")));
	}

	[Fact]
	public void TheTableIsLaidOutForTheScreenAndAgainWhenItTurns() {
		Game game = Play.Dealt();
		USLayout layout = USLayout.instance;
		Vector3 Pile(string name) { return Game.Pile(name).transform.position; }
		Assert.True(layout.uiPortrait.activeSelf);
		// In portrait the stack sits above pile0, the waste above pile1 and hearts above pile3, on
		// the same columns.
		Assert.Equal(new[] { Pile("pile0").x, Pile("pile1").x, Pile("pile3").x }, new[] { Pile("stack").x, Pile("waste").x, Pile("hearts").x });
		Assert.True(Pile("stack").z > Pile("pile0").z);
		Assert.Equal(layout.cardWidth, Pile("pile1").x - Pile("pile0").x, 3);
		Transform card = Play.Card("AH").transform.Find("Card");
		Assert.Equal(layout.cardWidth * 0.95f, card.localScale.x, 3);
		// A square screen keeps the portrait layout, with the stack still above pile0.
		game.Do("screen 1200 1200 Portrait");
		Assert.Equal(Pile("pile0").x, Pile("stack").x);
		float portraitWidth = layout.cardWidth;

		// In landscape the stack and foundations lie on one line: hearts sits 9 card widths right
		// of the stack, and pile0 1.5 card widths right of it.
		game.Do("screen 1920 1080 LandscapeLeft");
		game.Frame();
		Assert.True(layout.uiLandscape.activeSelf);
		Assert.False(layout.uiPortrait.activeSelf);
		Assert.NotEqual(portraitWidth, layout.cardWidth);
		Assert.Equal(layout.cardWidth, Pile("pile1").x - Pile("pile0").x, 3);
		Assert.Equal(layout.cardWidth * 9, Pile("hearts").x - Pile("stack").x, 3);
		Assert.Equal(layout.cardWidth * 1.5f, Pile("pile0").x - Pile("stack").x, 3);
		Assert.Equal(Pile("stack").z, Pile("hearts").z, 3);
		Assert.Equal(layout.cardWidth * 0.95f, card.localScale.x, 3);
	}
}
