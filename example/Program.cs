using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start command: starts the game server stand-in, builds the scene and runs frames in real
/// time, reading input lines from standard input until it ends (see README.md).
/// Settings: SL_SERVER (the server's URL, on this machine), SL_PLATFORM, SL_DATA (where
/// preferences, the image cache and the server stand-in's state are kept).
/// </summary>
public static class Program {
	static string Setting(string name, string fallback) { return Environment.GetEnvironmentVariable(name) ?? fallback; }

	public static void Main() {
		string server = Setting("SL_SERVER", "http://127.0.0.1:5080");
		RuntimePlatform platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), Setting("SL_PLATFORM", "Android"));
		string dataPath = Setting("SL_DATA", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "klondike"));
		Directory.CreateDirectory(dataPath);
		Microsoft.AspNetCore.Builder.WebApplication stub = GameServer.Start(server, Path.Combine(dataPath, "server.json"));
		BlockingCollection<string> input = new BlockingCollection<string>();
		new Thread(() => {
			for (string line; (line = Console.ReadLine()) != null;) input.Add(line);
			input.CompleteAdding();
		}) { IsBackground = true }.Start();

		Game game = Game.Start(server, dataPath, platform);
		game.realTime = true;
		while (!input.IsCompleted) {
			string line;
			if (!input.TryTake(out line)) {
				game.Frame();
				continue;
			}
			try {
				Console.Write(game.Do(line));
			} catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}
		}
		PlayerPrefs.Save();
		stub.StopAsync().Wait();
	}
}
