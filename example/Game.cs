using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Runs the scene frame by frame; is the input device (tap, drag, click, type, wait, screen) and
/// the screen (show). Piles and objects are named without spaces, in any case: "pile0", "guestbutton".
/// </summary>
public class Game {
	public const float FrameTime = 1 / 60f;
	/// <summary>Frames take real time (the start command); tests step game time without waiting.</summary>
	public bool realTime;

	public static Game Start(string server, string dataPath, RuntimePlatform platform) {
		FB.standInRestart();
		Application.platform = platform;
		Application.persistentDataPath = dataPath;
		Screen.width = 1080;
		Screen.height = 1920;
		Screen.orientation = ScreenOrientation.Portrait;
		Engine.Reset();
		Engine.LoadScene(() => Scene.Build(server));
		return new Game();
	}

	public void Frame() {
		Engine.Frame(FrameTime);
		if (realTime) Thread.Sleep((int)(FrameTime * 1000));
	}

	/// <summary>Runs frames for the given seconds, at least one.</summary>
	public void Advance(float seconds) {
		for (float t = 0; t == 0 || t < seconds; t += FrameTime) Frame();
	}

	/// <summary>Runs frames until done (the server's answers have come); false after the timeout.</summary>
	public bool Until(Func<bool> done, float timeoutSeconds = 10) {
		Stopwatch clock = Stopwatch.StartNew();
		while (!done()) {
			if (clock.Elapsed.TotalSeconds > timeoutSeconds) return false;
			Frame();
			Thread.Sleep(1);
		}
		return true;
	}

	/// <summary>Carries out one input line; returns what the screen shows for "show".</summary>
	public string Do(string line) {
		string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string rest = string.Join(" ", a.Skip(1));
		switch (a.Length == 0 ? "" : a[0]) {
		case "": return "";
		case "tap":
			Tap(Target(a[1], a.Length > 2 ? int.Parse(a[2]) : 1));
			return "";
		case "drag":
			Drag(Target(a[1], int.Parse(a[2])), Pile(a[3]));
			return "";
		case "click":
			Click(rest);
			Frame();
			return "";
		case "type":
			Found<InputField>(a[1]).text = string.Join(" ", a.Skip(2));
			Frame();
			return "";
		case "wait":
			Advance(float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture));
			return "";
		case "screen":
			Screen.width = int.Parse(a[1]);
			Screen.height = int.Parse(a[2]);
			Screen.orientation = (ScreenOrientation)Enum.Parse(typeof(ScreenOrientation), a[3], true);
			Frame();
			return "";
		case "show": return Show();
		}
		throw new ArgumentException("Unknown input: " + line);
	}

	static string Name(string name) { return name.Replace(" ", "").ToLowerInvariant(); }

	public static USDynamicContainer Pile(string name) {
		USDynamicContainer pile = USLayout.instance.allContainers.FirstOrDefault(c => Name(c.name) == Name(name));
		if (pile == null) throw new ArgumentException("No pile " + name);
		return pile;
	}

	/// <summary>The pile's cards, bottom first.</summary>
	public static List<USAnimatableCard> Cards(USDynamicContainer pile) {
		return (List<USAnimatableCard>)typeof(USDynamicContainer).GetField("cards", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pile);
	}

	/// <summary>The n-th card from the top of a pile, or its place holder when it is empty.</summary>
	static GameObject Target(string pile, int n) {
		USDynamicContainer dc = Pile(pile);
		List<USAnimatableCard> cards = Cards(dc);
		return cards.Count == 0 ? dc.transform.Find("Place Holder").gameObject : cards[cards.Count - n].gameObject;
	}

	void Tap(GameObject target) {
		if (!target.activeInHierarchy) return;
		Engine.Send(target, "OnMouseDown");
		Frame();
		Engine.Send(target, "OnMouseUp");
		Advance(0.25f);
	}

	/// <summary>Press, drag over the other pile, enter its drop zone, release.</summary>
	void Drag(GameObject card, USDynamicContainer to) {
		Engine.Send(card, "OnMouseDown");
		Advance(0.15f);
		Transform zone = to.transform.Find("Drop Zone");
		Input.mousePosition = Camera.main.WorldToScreenPoint(zone.position);
		Engine.Send(card, "OnMouseDrag");
		Frame();
		Engine.Send(card, "OnTriggerEnter", zone.GetComponent<Collider>());
		Engine.Send(card, "OnMouseUp");
		Advance(0.25f);
	}

	static T Found<T>(string name) where T : Component {
		T found = Object.FindObjectsOfType(typeof(T)).Cast<T>().FirstOrDefault(c => Name(c.name) == Name(name));
		if (found == null) throw new ArgumentException("No active " + typeof(T).Name + " " + name);
		return found;
	}

	/// <summary>A toggle or button by its object's name, or a button by its label.</summary>
	static void Click(string name) {
		Toggle toggle = Object.FindObjectsOfType(typeof(Toggle)).Cast<Toggle>().FirstOrDefault(t => Name(t.name) == Name(name));
		if (toggle != null) {
			toggle.isOn = !toggle.isOn;
			return;
		}
		Button button = Object.FindObjectsOfType(typeof(Button)).Cast<Button>().FirstOrDefault(b => Name(b.name) == Name(name) || Name(Label(b)) == Name(name));
		if (button == null) throw new ArgumentException("No active button or toggle " + name);
		if (button.interactable) button.onClick.Invoke();
	}

	static string Label(Button button) {
		Text label = button.GetComponentInChildren<Text>();
		return label == null ? "" : label.text ?? "";
	}

	public static string Face(USAnimatableCard card) {
		return card.card.faceDown ? "##" : USConstants.USSymbol[(int)card.card.value] + "HSDC"[(int)card.card.face];
	}

	public static string Show() {
		StringBuilder screen = new StringBuilder();
		foreach (USDynamicContainer pile in USLayout.instance.allContainers)
			screen.AppendLine(Name(pile.name) + ": " + string.Join(" ", Cards(pile).Select(Face)));
		USManager manager = USManager.instance;
		screen.AppendLine("score " + manager.lblScore.text + "  moves " + manager.lblMoves.text + "  time " + manager.lblTimer.text);
		screen.AppendLine("message: " + Found<Text>("Message").text);
		IEnumerable<Transform> windows = Scene.canvas.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf);
		screen.AppendLine("windows: " + string.Join(", ", windows.Select(t => t.name)));
		return screen.ToString();
	}
}
