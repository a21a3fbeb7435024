/*
 * Play.Start boots the game on a chosen platform, optionally over an existing data folder, and
 * each test then drives the adventure window with scripted clicks. Assertions check lock images,
 * cached previews, the challenge, buy and coin windows, coin balances, the loaded scene, dealt
 * cards and log lines. Button and Locked find a theme's button by its "Theme N" object name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>The adventure window's themes: locks, images, challenges, buying and loading.</summary>
public class ThemeTests {
	static SLAdventureButton Button(int id) { return GameObject.Find("Theme " + id).GetComponent<SLAdventureButton>(); }
	/// <summary>
	/// A theme counts as locked exactly when its button's lock image is active.
	/// </summary>
	static bool Locked(int id) { return Button(id).lockImage.gameObject.activeSelf; }

	static Game Themes(RuntimePlatform platform, string data = null) {
		Game game = Play.Start(platform, data);
		// Saves and loads are counted together, so this wait passes on a first run, which saves
		// images, and on a rerun over the same data folder, which loads them.
		Assert.True(game.Until(() => Play.Logged("Got player initialdata") && Play.Log(" saved to cache").Length + Play.Log(" loaded from cache").Length == 6));
		return game;
	}

	[Fact]
	public void ThemesAreLockedUntilOwnedAndDoneAndTheirImagesAreCached() {
		string data = Play.NewData();
		Themes(RuntimePlatform.WindowsEditor, data);
		Assert.Equal(new[] { false, true, true }, new[] { Locked(1), Locked(2), Locked(3) });
		Assert.True(Button(1).iconImage.gameObject.activeSelf);
		Assert.Equal(2, Button(1).iconImage.sprite.texture.width);
		Assert.True(File.Exists(Path.Combine(data, "cache/imageCache/previews/1_preview.png")));

		// The same data folder is reused, so this run must read the icon from the cache written by
		// the first run.
		Themes(RuntimePlatform.Android, data);
		Assert.True(Play.Logged("previews/1_icon.png loaded from cache"));
		Assert.Equal(new[] { false, false, true }, new[] { Locked(1), Locked(2), Locked(3) });
		// Clearing the cache removes the whole cache directory, not only the image files.
		USManager.instance.ClearCache();
		Assert.False(Directory.Exists(Path.Combine(data, "cache")));
	}

	[Fact]
	public void PlayingAThemeOpensItsChallengesOrTheBuyWindowOrLoadsIt() {
		Game game = Themes(RuntimePlatform.WindowsEditor);
		game.Do("click theme 3");
		Assert.True(USManager.instance.uiChallengeWindow.gameObject.activeSelf);
		Assert.Equal("[ ] Win a game\n", USManager.instance.uiChallengeWindow.challengesText.text);
		game.Do("click theme 2");
		Assert.True(USManager.instance.uiBuyThemeWindow.gameObject.activeSelf);
		Assert.Equal("Ocean", USManager.instance.uiBuyThemeWindow.nameText.text);
		UnityEngine.Object.Destroy(GameObject.Find("Theme 3"));

		game.Do("click theme 1");
		Assert.True(game.Until(() => !USManager.instance.dealing));
		Assert.Equal("Classic", SceneManager.GetActiveScene().name);
		Assert.False(USData.instance.uiThemeWindow.activeSelf);
		Texture hearts = new Texture2D(4, 4);
		// The texture is swapped before the theme is reloaded, so the card assertion shows that
		// cards take the theme's material when they are dealt.
		USTheme.instance.materials[USFace.Heart] = hearts;
		game.Do("click themes button");
		game.Do("click theme 1");
		game.Advance(0.1f);
		Assert.Same(hearts, Play.Card("5H").card.GetComponent<Renderer>().material.GetTexture("_MainTex"));
		// The music is checked three seconds later, after the deal.
		game.Advance(3);
		AudioSource music = GameObject.Find("Background Music").GetComponent<AudioSource>();
		Assert.Same(USTheme.instance.backgroundMusic, music.clip);
		Assert.True(music.isPlaying);
	}

	[Fact]
	public void OnWebGLTheThemeIsDownloadedWithItsProgressThenDealt() {
		Game game = Themes(RuntimePlatform.WebGLPlayer);
		game.Do("click theme 1");
		// Both conditions are awaited together, so the download must reach 100% and the deal must
		// also finish.
		Assert.True(game.Until(() => Play.Logged("100% complete") && USManager.instance.dealt && !USManager.instance.dealing));
		Assert.True(Play.Logged("[Classic] 0% complete"));
		Assert.False(USManager.instance.uiAdventureWindow.activeSelf);
		Assert.Equal("Classic", SceneManager.GetActiveScene().name);
		Assert.Equal(23, Game.Cards(Game.Pile("stack")).Count);
		Assert.False(USData.instance.uiThemeWindow.activeSelf);
		game.Do("click themes button");
		Assert.NotNull(GameObject.Find("Theme 2"));
	}

	[Fact]
	public void BuyingAThemeOwnsItWithEnoughCoinsElseOpensTheCoinWindow() {
		Game game = Themes(RuntimePlatform.WindowsEditor);
		game.Do("click theme 2");
		game.Do("click buy theme button");
		Assert.True(game.Until(() => !Locked(2)));
		Assert.Equal("20", USData.instance.GetValue("coins"));

		// The buy window is opened directly because clicking theme 3 opens its challenges instead.
		Button(3).OpenBuyThemeWindow();
		game.Do("click buy theme button");
		Assert.True(game.Until(() => USData.instance.uiBuyWindow.activeSelf));
		Assert.Contains("message: You do not have enough coins for this theme", game.Do("show"));
		// A failed purchase leaves the coin balance unchanged.
		Assert.Equal("20", USData.instance.GetValue("coins"));
	}

	[Fact]
	public void CompletedChallengesFromTheServerUnlockTheirThemes() {
		Game game = Themes(RuntimePlatform.Android);
		Assert.True(Locked(3));
		// The score goes to the server first, so the challenge refresh can return the challenge as
		// completed.
		Play.SendScore(Play.Server, Play.Deck);
		game.Do("click theme 3");
		game.Do("click refresh challenges");
		Assert.True(game.Until(() => !Locked(3)));
		Assert.Contains(1, USData.instance.completedChallenges);
		// One frame runs so the window's text shows the refreshed challenge list.
		game.Frame();
		Assert.Equal("[x] Win a game\n", USManager.instance.uiChallengeWindow.challengesText.text);
		game.Do("click close challenges");
		// Once theme 3 is unlocked, clicking it starts a deal instead of opening its challenges.
		game.Do("click theme 3");
		Assert.True(game.Until(() => !USManager.instance.dealing));
	}
}
