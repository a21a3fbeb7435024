// Stand-in for the game server, which can't be had (not the real one): a small web service on
// ASP.NET Core bound to 127.0.0.1, answering what the game asks under /sl/api/. Its state is kept
// in memory and, when it is given a state file, read from that file and written back after each
// request. Every answer is computed from what it was sent and what it stored; themes and server
// info come from its own data file, data.json.
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class GameServer {
	class User {
		public int id;
		public HashSet<string> tokens = new() { Guid.NewGuid().ToString("N") };
		public string nickname, lang = "", difficulty = "easy", fbUserId = "", firstName = "", lastName = "", firebase;
		public int coins, xp, level = 1, levelUpProgress;
		public List<JsonObject> scores = new();
		public HashSet<int> themes = new();
		public HashSet<string> actions = new();
		public JsonObject Best => scores.OrderByDescending(s => (int)s["finalScore"]).FirstOrDefault();
	}

	class Purchase {
		public string userId;
		public int quantity;
		public bool used;
	}

	class State {
		public Dictionary<string, User> users = new();
		public Dictionary<string, int> counters = new(), fbLinks = new();
		public Dictionary<string, Purchase> purchases = new();
		public List<JsonObject> shuffles = new();
	}

	/// <summary>
	/// Starts the server on the URL (e.g. http://127.0.0.1:5080; port 0 picks a free one) and returns
	/// it running; with a state file, it goes on from the state kept there.
	/// </summary>
	public static WebApplication Start(string url, string stateFile = null) {
		JsonNode data = JsonNode.Parse(typeof(GameServer).Assembly.GetManifestResourceStream("data.json"));
		JsonArray themes = data["themes"].AsArray();
		JsonSerializerOptions json = new() { IncludeFields = true, IgnoreReadOnlyProperties = true };
		State state = stateFile != null && File.Exists(stateFile) ? JsonSerializer.Deserialize<State>(File.ReadAllText(stateFile), json) : new();
		Dictionary<string, User> users = state.users;
		Dictionary<string, int> counters = state.counters, fbLinks = state.fbLinks;
		Dictionary<string, Purchase> purchases = state.purchases;
		List<JsonObject> shuffles = state.shuffles;
		SemaphoreSlim gate = new(1);
		byte[] blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAADklEQVR42mP4DwYMEAoAU7oL9YXEbhEAAAAASUVORK5CYII=");

		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
		builder.Logging.ClearProviders();
		builder.WebHost.UseUrls(url);
		WebApplication app = builder.Build();

		User Get(string id) => users.GetValueOrDefault(id);
		int Wins(User u) => u?.scores.Count ?? 0;
		int[] Challenges(User u) => themes.SelectMany(t => t["challenges"].AsArray()).Where(c => Wins(u) >= (int)c["wins"]).Select(c => (int)c["id"]).ToArray();
		async Task<string> Body(HttpRequest r) => await new StreamReader(r.Body).ReadToEndAsync();

		// One request at a time, the state written after each; an empty user id (a call made before registration) is kept as "-".
		app.Use(async (ctx, next) => {
			ctx.Request.Path = ctx.Request.Path.Value.Replace("/users//", "/users/-/");
			await gate.WaitAsync();
			try {
				await next(ctx);
				if (stateFile != null) File.WriteAllText(stateFile, JsonSerializer.Serialize(state, json));
			} finally { gate.Release(); }
		});
		app.UseRouting();

		app.MapGet("/sl/api/public/serverinfo", () => data["serverInfo"]);
		app.MapGet("/sl/api/themes", () => new JsonObject { ["themes"] = themes.DeepClone() });
		app.MapGet("/sl/api/login/register", () => {
			User u = new() { id = users.Count + 1, coins = (int)data["startCoins"] };
			u.nickname = "Player" + u.id;
			users[u.id.ToString()] = u;
			return Results.Json(new { userId = u.id, jwtToken = u.tokens.First() });
		});
		app.MapGet("/sl/api/public/winningshuffles/random", (bool easiest) => {
			if (shuffles.Count == 0) return Results.Text("");
			return Results.Json(easiest ? shuffles.OrderBy(s => (int)s["moves"]).First() : shuffles[Random.Shared.Next(shuffles.Count)]);
		});
		// The Facebook login proves who calls: the caller's token also serves the user linked to the account.
		app.MapGet("/sl/api/login/fb", (string fbToken, string userId, HttpRequest r) => {
			int id;
			if (!fbLinks.TryGetValue(fbToken, out id)) fbLinks[fbToken] = id = int.Parse(userId);
			User u = Get(id.ToString());
			u.tokens.Add(r.Headers["X-Client-Token"]);
			u.fbUserId = fbToken.Substring(fbToken.LastIndexOf('-') + 1);
			u.firstName = "Facebook";
			u.lastName = "User " + u.fbUserId;
			return Results.Json(new { userId = u.id, u.fbUserId, u.firstName, u.lastName });
		});
		app.MapGet("/sl/api/fbproducts/startpurchase", (string userId, int quantity) => {
			string requestId = Guid.NewGuid().ToString("N");
			purchases[requestId] = new Purchase { userId = userId, quantity = quantity };
			return Results.Json(new { requestId });
		});
		app.MapPut("/sl/api/fbproducts/validatepurchase", async (string userId, HttpRequest r) => {
			JsonNode update = JsonNode.Parse(await Body(r));
			User u = Get(userId);
			Purchase p = purchases.GetValueOrDefault((string)update["requestId"] ?? "");
			bool valid = u != null && p != null && p.userId == userId && !p.used && (string)update["status"] == "completed";
			if (valid) {
				p.used = true;
				u.coins += p.quantity;
			}
			return Results.Json(new { status = valid ? "completed" : "failed", quantity = valid ? p.quantity : 0, newPlayerBalance = u?.coins ?? 0 });
		});
		app.MapGet("/static/{**path}", (string path) => Results.Bytes(path.EndsWith(".png") ? blank : "stand-in theme bundle"u8.ToArray()));

		// A user's own calls: a known user must send its token.
		RouteGroupBuilder user = app.MapGroup("/sl/api/users/{id}");
		user.AddEndpointFilter(async (ctx, next) => {
			HttpContext http = ctx.HttpContext;
			User u = Get((string)http.Request.RouteValues["id"]);
			if (u != null && !u.tokens.Contains(http.Request.Headers["X-Client-Token"])) {
				http.Response.Headers["X-Error"] = "INVALID_TOKEN";
				return Results.StatusCode(401);
			}
			return await next(ctx);
		});
		user.MapGet("/counters", (string id, string type) => {
			counters[id + ":" + type] = counters.GetValueOrDefault(id + ":" + type) + 1;
			return counters[id + ":" + type];
		});
		user.MapGet("/initialdata", (string id) => {
			User u = Get(id);
			if (u == null) return Results.Json(new { error = "NO_SUCH_USER", errorMessage = "No user " + id });
			JsonObject best = u.Best;
			return Results.Json(new {
				error = "", bestScore = (int?)best?["finalScore"] ?? 0, bestMoves = (int?)best?["moves"] ?? 0, bestTime = (int?)best?["time"] ?? 0,
				u.level, u.xp, u.levelUpProgress, numGamesCompleted = Wins(u), u.coins, u.lang, u.difficulty, u.nickname, u.fbUserId, u.firstName, u.lastName,
				themeIds = u.themes, challengeIds = Challenges(u)
			});
		});
		user.MapGet("/challenges", (string id) => Results.Json(new { challengeIds = Challenges(Get(id)) }));
		user.MapGet("/buyTheme/{themeId}", (string id, int themeId) => {
			User u = Get(id);
			int cost = (int)themes.First(t => (int)t["id"] == themeId)["cost"];
			if (!u.themes.Contains(themeId) && u.coins < cost)
				return Results.Json(new { error = true, errorType = "INSUFFICIENT_COINS", errorMessage = "Not enough coins", themeId, newBalance = u.coins });
			if (u.themes.Add(themeId)) u.coins -= cost;
			return Results.Json(new { error = false, themeId, newBalance = u.coins });
		});
		user.MapGet("/nicknameAvailable", (string id, string nickname) => users.Values.Any(o => o.nickname == nickname && o.id.ToString() != id) ? "false" : "true");
		foreach (string field in new[] { "nickname", "lang", "difficulty" }) {
			user.MapPost("/" + field, async (string id, HttpRequest r) => {
				string value = WebUtility.UrlDecode(await Body(r));
				User u = Get(id);
				if (field == "nickname") u.nickname = value; else if (field == "lang") u.lang = value; else u.difficulty = value;
				return value;
			});
		}
		user.MapPut("/firebase", async (string id, HttpRequest r) => Get(id).firebase = await Body(r));
		user.MapPut("/callToActions", async (string id, HttpRequest r) => {
			string action = (string)JsonNode.Parse(await Body(r))["action"];
			Get(id).actions.Add(action);
			return action;
		});
		// A won deal: a plain rule gives the final score (a bonus for each second under ten minutes),
		// xp (the final score), and a level for every 1000 xp; the shuffle is kept as a winning one.
		user.MapPut("/scores", async (string id, HttpRequest r) => {
			User u = Get(id);
			JsonObject score = JsonNode.Parse(await Body(r)).AsObject();
			int finalScore = (int)score["score"] + Math.Max(0, 600 - (int)score["time"]);
			score["finalScore"] = finalScore;
			score["createdDate"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			u.scores.Add(score);
			shuffles.Add(new JsonObject { ["winningShuffleId"] = shuffles.Count + 1, ["moves"] = (int)score["moves"], ["shuffle"] = (string)score["shuffle"] });
			int level = 1 + (u.xp += finalScore) / 1000;
			bool levelUp = level > u.level;
			u.level = level;
			u.levelUpProgress = u.xp % 1000 / 10;
			return Results.Json(new { u.xp, u.level, u.levelUpProgress, finalScore, numGamesCompleted = Wins(u), levelUp });
		});
		user.MapGet("/scores/top", (string id) => Results.Json(new { scores = (Get(id)?.scores ?? new()).OrderByDescending(s => (int)s["finalScore"]).Take(10) }));
		user.MapGet("/leaderboard/{name}/aroundMe", (string id, string name) => {
			List<User> ranked = users.Values.Where(o => o.scores.Count > 0).OrderByDescending(o => (int)o.Best["finalScore"]).ToList();
			int me = Math.Max(0, ranked.FindIndex(o => o.id.ToString() == id));
			int from = Math.Max(0, me - 5);
			return Results.Json(new { entries = ranked.Skip(from).Take(11).Select((o, i) => new { rank = from + i + 1, o.nickname, score = (int)o.Best["finalScore"] }) });
		});

		app.Start();
		return app;
	}
}
