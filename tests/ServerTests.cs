/*
 * Checks how the game's data calls behave against a local game server: registration, a stored user
 * being reloaded, a user or token the server rejects, and a server that cannot be reached. Each
 * test reuses one data folder across two Play.Start calls, so the second start reads the
 * preferences the first start saved. All results are checked through USData values, PlayerPrefs
 * and the collected log.
 */
using UnityEngine;

/// <summary>The data jobs against the server stand-in: registration, the saved user, failed calls.</summary>
public class ServerTests {
	[Fact]
	public void FirstStartRegistersAndStoresTheInitialDataThenALaterStartOnANewServerWithTheSameStateLoadsTheSameUser() {
		// The server state file sits in the test's own data folder, so a second server started on
		// it knows the same users.
		string data = Play.NewData(), state = Path.Combine(data, "server.json");
		Microsoft.AspNetCore.Builder.WebApplication first = GameServer.Start("http://127.0.0.1:0", state);
		Game game = Play.Start(data: data, url: first.Urls.First());
		Assert.True(game.Until(() => Play.Logged("Got player initialdata")));
		USData store = USData.instance;
		string userId = store.GetValue("userId");
		Assert.NotEmpty(userId);
		Assert.NotEmpty(store.GetValue("jwtToken"));
		Assert.Equal("100", store.GetValue("coins"));
		Assert.Equal("1", store.GetValue("level"));
		Assert.Equal("Player" + userId, store.GetValue("nickname"));
		Assert.Equal("en", store.GetValue("lang"));
		Assert.True(store.uiLangWindow.activeSelf);
		Assert.True(Play.Logged("Sent metric"));
		// The preferences are saved before the server stops, so the next start finds the stored
		// user id and token.
		PlayerPrefs.Save();
		first.StopAsync().Wait();

		game = Play.Start(data: data, url: GameServer.Start("http://127.0.0.1:0", state).Urls.First());
		Assert.True(game.Until(() => Play.Logged("Got player initialdata")));
		// Because the new server loads the same state file, it accepts the stored user and no new
		// registration is made.
		Assert.False(Play.Logged("Registering new backend user"));
		Assert.Equal(userId, USData.instance.GetValue("userId"));
		Assert.Empty(Play.Errors());
	}

	[Fact]
	public void AUserTheServerDoesNotKnowIsWipedAndANewOneRegistered() {
		string data = Play.NewData();
		Game game = Play.Start(data: data);
		Assert.True(game.Until(() => Play.Logged("Got player initialdata")));
		// The stored id is replaced with one the server has never issued, so the next start has to
		// wipe it and register again.
		PlayerPrefs.SetString("userid", "999999");
		PlayerPrefs.SetString("nickname", "gone");
		PlayerPrefs.Save();

		game = Play.Start(data: data);
		Assert.True(game.Until(() => Play.Logged("Registration success")));
		Assert.True(Play.Logged("No user 999999"));
		Assert.True(game.Until(() => Play.Logged("Not a facebook user")));
		Assert.NotEqual("999999", USData.instance.GetValue("userId"));
		Assert.StartsWith("Player", PlayerPrefs.GetString("nickname"));
	}

	[Fact]
	public void AFailedCallReachesTheErrorHandlerWithItsErrorHeader() {
		string data = Play.NewData();
		Game game = Play.Start(data: data);
		Assert.True(game.Until(() => Play.Logged("Got player initialdata")));
		// The server rejects this token, so the initialdata call fails with a 401 and an
		// INVALID_TOKEN error header.
		PlayerPrefs.SetString("jwttoken", "stolen");
		PlayerPrefs.Save();

		game = Play.Start(data: data);
		Assert.True(game.Until(() => Play.Errors().Any(e => e.Contains("/initialdata"))));
		Assert.Contains("errorHeader=INVALID_TOKEN", Play.Errors().First(e => e.Contains("/initialdata")));
		Assert.Contains("401", Play.Errors().First(e => e.Contains("/initialdata")));
	}

	[Fact]
	public void WithTheServerDownTheErrorHandlerLogsTheFailedCalls() {
		// No server answers at this address, so every call fails.
		Game game = Play.Start(url: "http://127.0.0.1:9");
		Assert.True(game.Until(() => Play.Errors().Any(e => e.Contains("/serverinfo"))));
		game.Advance(1);
		// Failed calls may only be logged as errors; no exception may escape during the next
		// second.
		Assert.DoesNotContain(Play.log, l => l.Contains("Exception"));
	}
}
