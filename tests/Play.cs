using Facebook.Unity;
using Microsoft.AspNetCore.Builder;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as example/ does, against one server stand-in for the whole run, with fresh
/// preferences unless a data folder is given; collects the log.
/// </summary>
public static class Play {
	static WebApplication server;
	public static List<string> log = new();

	public static string Server {
		get {
			server ??= GameServer.Start("http://127.0.0.1:0");
			return server.Urls.First();
		}
	}

	public static string NewData() { return Directory.CreateTempSubdirectory("klondike-test").FullName; }

	public static Game Start(RuntimePlatform platform = RuntimePlatform.Android, string data = null, string url = null) {
		log = new();
		FB.standInUserId = Guid.NewGuid().ToString("N");
		FB.standInCancelsLogin = false;
		FB.Canvas.completesPayments = false;
		UnityEngine.Advertisements.Advertisement.standInReady = true;
		Engine.log = line => { lock (log) log.Add(line); };
		return Game.Start(url ?? Server, data ?? NewData(), platform);
	}

	public static bool Logged(string text) { return Log(text).Any(); }
	public static string[] Log(string text) { lock (log) return log.Where(l => l.Contains(text)).ToArray(); }
	public static string[] Errors() { lock (log) return log.Where(l => l.StartsWith("Error:")).ToArray(); }

	/// <summary>Started, registered and logged in as a guest.</summary>
	public static Game LoggedIn(RuntimePlatform platform = RuntimePlatform.Android, string data = null) {
		Game game = Start(platform, data);
		Assert.True(game.Until(() => Logged("Got player initialdata") && USData.instance.themes.Count == 3), "registered");
		game.Do("click guest button");
		Assert.True(game.Until(() => Logged("Set user firebase response")), "logged in");
		return game;
	}

	/// <summary>Logged in, the free theme picked and the deal done.</summary>
	public static Game Dealt(RuntimePlatform platform = RuntimePlatform.Android, string data = null) {
		Game game = LoggedIn(platform, data);
		game.Do("click theme 1");
		Assert.True(game.Until(() => !USManager.instance.dealing), "dealt");
		game.Advance(0.5f);
		return game;
	}

	/// <summary>Opens the settings, clicks a toggle, closes them.</summary>
	public static void Toggle(Game game, string toggle) {
		game.Do("click settings button");
		game.Do("click " + toggle);
		game.Do("click close settings");
	}

	public static USAnimatableCard Card(string name) {
		int value = Array.IndexOf(USConstants.USSymbol, name.Substring(0, name.Length - 1));
		int face = "HSDC".IndexOf(name[^1]);
		return USManager.instance.faceValueLookup[face + ":" + value];
	}

	/// <summary>Lays cards on a pile, bottom first; "#" marks a face-down card.</summary>
	public static void Lay(string pile, params string[] cards) {
		USDynamicContainer dc = Game.Pile(pile);
		dc.RemoveAllCards();
		foreach (string name in cards) {
			USAnimatableCard card = Card(name.TrimStart('#'));
			if (card.dc != null && card.dc != dc) Game.Cards(card.dc).Remove(card);
			Transform above = card.transform.Find("Animatable Card");
			if (above != null) above.SetParent(USLayout.instance.sceneRoot.transform);
			card.card.faceDown = name.StartsWith("#");
			dc.DealCard(card);
		}
		dc.UpdateCards(false);
	}

	/// <summary>Empties every pile, then lays each "pile: cards" line, and lets the cards settle.</summary>
	public static void Table(Game game, params string[] piles) {
		foreach (USDynamicContainer dc in USLayout.instance.allContainers) Lay(dc.name);
		foreach (string line in piles) {
			string[] parts = line.Split(':');
			Lay(parts[0], parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries));
		}
		game.Advance(0.3f);
	}

	/// <summary>Ace up to the given rank of a suit, e.g. Run("Q", 'H').</summary>
	public static string Run(string top, char suit) {
		return string.Join(" ", USConstants.USSymbol.Take(Array.IndexOf(USConstants.USSymbol, top) + 1).Select(v => v + suit));
	}

	/// <summary>The whole deck in suit and rank order, as a shuffle string.</summary>
	public static string Deck { get { return string.Join(",", Enumerable.Range(0, 52).Select(i => i / 13 + ":" + i % 13)); } }

	/// <summary>A won deal sent to the server as the user, as USData.SendScore sends it.</summary>
	public static void SendScore(string server, string shuffle) {
		HttpRequestMessage put = new HttpRequestMessage(HttpMethod.Put, server + "/sl/api/users/" + USData.instance.GetValue("userId") + "/scores") {
			Content = new StringContent("{\"score\":10,\"moves\":90,\"time\":100,\"shuffle\":\"" + shuffle + "\"}")
		};
		put.Headers.Add("X-Client-Token", USData.instance.GetValue("jwtToken"));
		Assert.True(new HttpClient().Send(put).IsSuccessStatusCode);
	}

	/// <summary>Counts one more of a counter for the user, returning the server's count.</summary>
	public static int Count(string type) {
		HttpRequestMessage get = new HttpRequestMessage(HttpMethod.Get, Server + "/sl/api/users/" + USData.instance.GetValue("userId") + "/counters?type=" + Application.platform + "." + type);
		get.Headers.Add("X-Client-Token", USData.instance.GetValue("jwtToken"));
		return int.Parse(new HttpClient().Send(get).Content.ReadAsStringAsync().Result);
	}

	public static string Show(string pile) { return string.Join(" ", Game.Cards(Game.Pile(pile)).Select(Game.Face)); }
}
