/*
 * Drives whole game sessions through the Play helpers and game.Do text commands, then checks the
 * UI, PlayerPrefs and the log lines the game writes. Time moves through game.Frame and
 * game.Advance. Asynchronous work such as server replies is awaited with game.Until, and each test
 * asserts its result. Each test starts its own session with Play.Start, LoggedIn or Dealt and
 * reads the game's singletons such as USData.instance. Whatever one test leaves in PlayerPrefs,
 * the Resources folder or the server can therefore be seen by the next.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Stats, leaderboard, nickname, difficulty, call to action, bound texts, sounds, scenery and preferences.</summary>
public class PanelTests {
	[Fact]
	public void StatsShowARowPerTopScoreInAlternatingColoursReplacingTheOldRows() {
		Game game = Play.LoggedIn();
		Play.SendScore(Play.Server, Play.Deck);
		Play.SendScore(Play.Server, Play.Deck);
		game.Do("click stats button");
		Assert.True(game.Until(() => USStats.instance.GetComponentsInChildren<SLScoreEntry>().Length == 2));
		SLScoreEntry[] rows = USStats.instance.GetComponentsInChildren<SLScoreEntry>();
		Assert.Equal(("510", "90", "1:40"), (rows[0].scoreText.text, rows[0].movesText.text, rows[0].timeText.text));
		// Adjacent rows must differ in colour, and with only two rows this is the whole check of
		// the alternation.
		Assert.NotEqual(rows[0].GetComponent<Image>().color, rows[1].GetComponent<Image>().color);

		Play.SendScore(Play.Server, Play.Deck);
		// Asking for top scores again must rebuild the list: three rows, not the five that
		// appending to the old two would give.
		USData.instance.GetTopScores();
		Assert.True(game.Until(() => USStats.instance.GetComponentsInChildren<SLScoreEntry>().Length == 3));
	}

	[Fact]
	public void TheLeaderboardShowsItsSpinnerThenARowPerEntry() {
		Game game = Play.LoggedIn();
		Play.SendScore(Play.Server, Play.Deck);
		game.Do("click stats button");
		game.Do("click leaderboard button");
		Image spinner = USLeaderboard.instance.loadingImage;
		// The spinner is checked straight after the click and then awaited until hidden, which
		// marks the reply as shown.
		Assert.True(spinner.gameObject.activeSelf);
		Assert.True(game.Until(() => !spinner.gameObject.activeSelf));
		SLLeaderboardEntry[] rows = USLeaderboard.instance.GetComponentsInChildren<SLLeaderboardEntry>();
		SLLeaderboardEntry mine = rows.Single(r => r.nicknameText.text == USData.instance.GetValue("nickname"));
		Assert.Equal("510", mine.scoreText.text);
		// Ranks are sorted numerically before comparing, so row order does not matter, but the
		// ranks must run from 1 to n with no gap or repeat.
		Assert.Equal(Enumerable.Range(1, rows.Length).Select(i => i.ToString()), rows.Select(r => r.rankText.text).OrderBy(int.Parse));
		Assert.Equal(USLeaderboard.instance.evenRowColor, rows[0].GetComponent<Image>().color);
	}

	[Fact]
	public void ANicknameIsOfferedOnlyWhenNoOtherUserHasItAndIsStored() {
		// A fresh random suffix keeps the name from already being taken by an earlier run.
		string nickname = "Ace" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Game game = Play.LoggedIn();
		game.Do("click settings button");
		game.Do("type nicknameinput " + nickname);
		game.Do("click check nickname");
		Assert.True(game.Until(() => USData.instance.uiChangeNickTickOn.activeSelf));
		Assert.True(USData.instance.uiChangeNickButton.interactable);
		game.Do("click change nickname");
		Assert.True(game.Until(() => USData.instance.GetValue("nickname") == nickname));

		// A second login, expected to be another user, now finds the name held. It must show
		// uiChangeNickTickOff and leave the change button not interactable.
		game = Play.LoggedIn();
		game.Do("click settings button");
		game.Do("type nicknameinput " + nickname);
		game.Do("click check nickname");
		Assert.True(game.Until(() => USData.instance.uiChangeNickTickOff.activeSelf));
		Assert.False(USData.instance.uiChangeNickTickOn.activeSelf);
		Assert.False(USData.instance.uiChangeNickButton.interactable);
	}

	[Fact]
	public void TheDifficultyIsKeptAndSentAndRestartsFollowIt() {
		Game game = Play.Dealt();
		game.Do("click settings button");
		game.Do("click intermediate");
		game.Do("click close settings");
		Assert.Equal("intermediate", PlayerPrefs.GetString("difficulty"));
		Assert.True(game.Until(() => Play.Logged("Set difficulty response from backend intermediate")));
		game.Do("click restart button");
		// One restart click followed by half a second does not yet load shuffles; only the second
		// click does.
		game.Advance(0.5f);
		Assert.False(Play.Logged("Loading random winning shuffles"));
		game.Do("click restart button");
		Assert.True(Play.Logged("Loading random winning shuffles"));
	}

	[Fact]
	public void TheCallToActionShowsAfterTenGamesAndTicksItsActionsAsTheyComplete() {
		Game game = Play.LoggedIn();
		game.Do("click call to action button");
		Assert.False(USData.instance.uiCallToAction.activeSelf);
		// Exactly ten completed games is enough, so the threshold is inclusive.
		USData.instance.SetValue("numGamesCompleted", "10");
		game.Do("click call to action button");
		game.Frame();
		SLCallToAction window = USData.instance.uiCallToAction.GetComponent<SLCallToAction>();
		Assert.False(window.btnFBInvite.gameObject.activeSelf);
		game.Do("click play store button");
		Assert.True(game.Until(() => window.tickReviewedOnPlayStore.sprite == window.tickOn));
		Assert.True(Play.Logged("OpenURL market://details?id="));
		Assert.True(window.askLater.gameObject.activeSelf);

		// The invite result is fed in directly rather than through a click.
		USData.instance.FBInvite(true);
		Assert.True(game.Until(() => window.tickInvitedFriends.sprite == window.tickOn));
		Assert.True(window.thankYou.gameObject.activeSelf);
		Assert.False(window.askLater.gameObject.activeSelf);
	}

	[Fact]
	public void BoundTextsFollowTheirDataAndEventsRunTheirActions() {
		Game game = Play.Start();
		// The coin text is read only after the initial data is logged as received.
		Assert.True(game.Until(() => Play.Logged("Got player initialdata")));
		Text coins = GameObject.Find("coins").GetComponent<Text>();
		Assert.Equal("100", coins.text);
		USData.instance.SetValue("coins", "5");
		// No frame passes between SetValue and the check, so the bound text must update at once.
		Assert.Equal("5", coins.text);
		game.Do("click settings button");
		game.Frame();
		Assert.StartsWith("Player", USData.instance.uiNicknameInput.text);
		Assert.Equal("Settings", GameObject.Find("Settings Title").GetComponent<Text>().text);
		Assert.True(USData.instance.uiLoginWindow.activeSelf);
		// A raised LoggedIn event alone closes the login window, with no frame in between.
		USEventManager.TriggerEvent("LoggedIn");
		Assert.False(USData.instance.uiLoginWindow.activeSelf);
	}

	[Fact]
	public void TheBuildLabelShowsTheBuildServicesManifestWhenThereIsOne() {
		// Resources.Load matches names without their last extension, so this file answers a load
		// of UnityCloudBuildManifest.json.
		string manifest = Path.Combine(AppContext.BaseDirectory, "Resources", "UnityCloudBuildManifest.json.txt");
		File.WriteAllText(manifest, "{\"buildNumber\":\"42\",\"cloudBuildTargetName\":\"android-release\"}");
		try {
			Game game = Play.Start();
			game.Do("click settings button");
			game.Frame();
			Assert.Equal("android-release v42", GameObject.Find("Build Label").GetComponent<Text>().text);
		} finally {
			// Deleting in finally keeps the manifest from reaching the plain session below or any
			// later test.
			File.Delete(manifest);
		}
		Game plain = Play.Start();
		plain.Do("click settings button");
		plain.Frame();
		Assert.Equal("dev build", GameObject.Find("Build Label").GetComponent<Text>().text);
	}

	[Fact]
	public void SoundsPlayForTheirEventsAndTheSceneryMoves() {
		Game game = Play.Dealt();
		AudioSource sounds = USManager.instance.GetComponent<AudioSource>();
		USAudioManager audio = USManager.instance.GetComponent<USAudioManager>();
		foreach ((string e, AudioClip clip) in new[] { ("CardPlace", audio.cardPlace), ("RecycleWaste", audio.wasteToStack), ("CardFlip", audio.cardFlip), ("DealCards", audio.cardsDeal) }) {
			USEventManager.TriggerEvent(e);
			// Compared by reference: each event must play that exact clip as a one-shot.
			Assert.Same(clip, sounds.lastOneShot);
		}
		game.Do("click restart button");
		Assert.True(game.Until(() => sounds.lastOneShot == audio.cardDeal), "the deal lays its cards out with their sound");
		Assert.True(game.Until(() => !USManager.instance.dealing));
		Play.Table(game, "stack: #QD", "pile0: AH");
		game.Do("tap pile0");
		USDynamicContainer hearts = Game.Pile("hearts");
		Assert.True(hearts.GetComponent<AudioSource>().isPlaying);
		// 0.5 + 1/26 is about 0.5385, checked to three decimal places.
		Assert.Equal(0.5f + 1 / 26f, hearts.GetComponent<AudioSource>().pitch, 3);
		Assert.True(hearts.particlesFaces.isPlaying && hearts.particlesStars.isPlaying);
		// The stub Renderer copies a shared material on its first read. Sameness here therefore
		// means the script set hearts.hearts through the material setter.
		Assert.Same(hearts.hearts, hearts.particlesFaces.GetComponent<Renderer>().material);

		Transform cloud = GameObject.Find("Cloud").transform;
		float x = cloud.position.x;
		game.Advance(200);
		Assert.NotEqual(x, cloud.position.x);
		Assert.Equal("FlareUp", GameObject.Find("Flare").GetComponent<Animator>().state);
		Assert.Equal(0.5f, GameObject.Find("Leaves").GetComponent<Animator>().speed);
		// In the stub, LookAt on a target straight below gives -atan2(-d, 0) in degrees, which is
		// 90.
		Assert.Equal(90, Camera.main.transform.eulerAngles.x, 3);
	}

	[Fact]
	public void PreferencesResetKeepsTheUserThePlayStoreOpensAndPauseStopsTheClock() {
		Game game = Play.Dealt();
		string userId = USData.instance.GetValue("userId");
		game.Do("click settings button");
		game.Do("click reset preferences");
		// Reset clears game data such as coins but keeps the login keys userid and jwttoken.
		Assert.False(PlayerPrefs.HasKey("coins"));
		Assert.Equal(userId, PlayerPrefs.GetString("userid"));
		Assert.NotEmpty(PlayerPrefs.GetString("jwttoken"));

		// The metrics sent so far are counted first, so only a new send can satisfy the wait
		// below.
		int sent = Play.Log("Sent metric").Length;
		USData.instance.OpenPlayStore();
		Assert.True(Play.Logged("OpenURL market://details?id="));
		Assert.True(game.Until(() => Play.Log("Sent metric").Length > sent));
		Assert.Equal(2, Play.Count("openPlayStore"));

		game.Do("click close settings");
		game.Do("click pause button");
		string paused = USManager.instance.lblTimer.text;
		game.Advance(3);
		Assert.Equal(paused, USManager.instance.lblTimer.text);
		game.Do("click resume button");
		game.Advance(3);
		Assert.NotEqual(paused, USManager.instance.lblTimer.text);
		// 59.6 seconds since the deal shows as 00:59, so the seconds are truncated, not rounded.
		USManager.instance.dealtTime = Time.time - 59.6f;
		game.Frame();
		Assert.Equal("00:59", USManager.instance.lblTimer.text);
	}
}
