/*
 * Builds the whole game scene in code. One "Managers" object carries the singleton scripts, a
 * camera is aimed at the table, the theme gets placeholder textures and sounds, and a canvas holds
 * windows whose buttons call public methods of USManager, USData, USSettings and the window
 * scripts directly. Game.Start hands Build to Engine.LoadScene, so it runs before any frame. The
 * helpers Go, Add, Label, Button and Toggle create named children. Prefab records roots in a
 * static list that Build marks as assets at its end and then empties. Game finds piles, buttons,
 * toggles and texts by these names, with spaces removed and case ignored, so renaming an object
 * changes which input lines reach it.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The game's scene as the scene file would hold it: managers, camera, theme, table, the UI
/// windows with their buttons wired to the scripts' public methods, and the prefabs.
/// </summary>
public static class Scene {
	/// <summary>
	/// Set on each Build. Game.Show lists the names of its active direct children as the open
	/// windows, so any window added straight under the canvas shows up there.
	/// </summary>
	public static GameObject canvas;

	public static void Build(string server) {
		// All manager scripts share one object. SLFirebase, SLNetworkManager and SLLoadScenes keep
		// only the first instance that wakes as their static instance.
		GameObject managers = Go("Managers");
		managers.AddComponent<USEventManager>();
		SLServerInfo info = managers.AddComponent<SLServerInfo>();
		info.server = server;
		info.staticContent = server + "/static/";
		managers.AddComponent<SLNetworkManager>();
		managers.AddComponent<SLFirebase>();
		managers.AddComponent<SLLoadScenes>();
		managers.AddComponent<SLUndoManager>();
		USData data = managers.AddComponent<USData>();
		USSettings settings = managers.AddComponent<USSettings>();
		USi18n i18n = managers.AddComponent<USi18n>();
		USManager manager = managers.AddComponent<USManager>();
		managers.AddComponent<AudioSource>();
		USAudioManager audio = managers.AddComponent<USAudioManager>();
		audio.cardPlace = Clip("Card Place");
		audio.wasteToStack = Clip("Waste To Stack");
		audio.cardFlip = Clip("Card Flip");
		audio.cardDeal = Clip("Card Deal");
		audio.cardsDeal = Clip("Cards Deal");

		GameObject table = Go("Table");
		table.AddComponent<USTable>();
		GameObject camera = Go("Main Camera");
		// Camera.main finds the camera by this tag. Game.Drag relies on it to turn the drop zone's
		// position into a mouse position.
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 10, 0);
		camera.AddComponent<Camera>();
		camera.AddComponent<USCamera>().lookAt = table;

		USTheme theme = Go("Theme").AddComponent<USTheme>();
		theme.themeId = 1;
		// Every public Texture field of USTheme gets its own 2x2 texture named after the field, so
		// a new Texture field is filled without any change here.
		foreach (FieldInfo f in typeof(USTheme).GetFields())
			if (f.FieldType == typeof(Texture)) f.SetValue(theme, new Texture2D(2, 2) { name = f.Name });
		theme.backgroundMusic = Clip("Theme Music");
		Go("Background Music").AddComponent<AudioSource>().gameObject.AddComponent<SLBackgroundMusic>();
		manager.rotator = Go("Rotator").AddComponent<SLRotator>();
		GameObject scenery = Go("Scenery");
		Add<SLCloud>(scenery, "Cloud");
		Add<Animator>(scenery, "Flare").gameObject.AddComponent<USFlare>();
		Add<Animator>(scenery, "Leaves").gameObject.AddComponent<SLAnimationSpeed>().speed = 0.5f;
		Add<USLily>(scenery, "Lily");
		Add<USFacebookProfile>(scenery, "Facebook Profile");

		canvas = Go("Canvas");
		USEventAware onLogin = canvas.AddComponent<USEventAware>();
		onLogin.eventName = "LoggedIn";
		onLogin.action = new UnityEvent();
		GameObject hud = Go("HUD", canvas);
		manager.lblScore = Add<Text>(hud, "Score");
		manager.lblMoves = Add<Text>(hud, "Moves");
		manager.lblTimer = Add<Text>(hud, "Timer");
		// Each of these Text objects is named after the data key it shows, so "coins", "level" and
		// the others can be found by those names.
		foreach (string key in new[] { "coins", "level", "userDisplayName", "bestScore" }) Add<Text>(hud, key).gameObject.AddComponent<USDataAware>().key = key;
		Add<Text>(hud, "Message").gameObject.AddComponent<USMessageAware>();
		Button(hud, "Restart Button", manager.Restart).gameObject.AddComponent<SLButtonRestart>();
		Button(hud, "Settings Button", () => manager.ShowSettings(true));
		Button(hud, "Stats Button", () => manager.ShowStats(true));
		Button(hud, "Pause Button", manager.Pause);
		Button(hud, "Resume Button", manager.Resume);
		Button(hud, "Call To Action Button", data.CallToAction);
		settings.threeLabel = Go("Three Label", hud);
		settings.noobGos = new[] { Go("Info Bubble", hud) };
		// The landscape UI starts inactive. Both roots, together with their undo buttons, are
		// handed to the layout further down.
		GameObject portrait = Go("Portrait UI", canvas), landscape = Go("Landscape UI", canvas, false);
		settings.undoButtons = new[] {
			Button(portrait, "Undo Button", () => SLUndoManager.instance.Undo()).gameObject,
			Button(landscape, "Undo Button Landscape", () => SLUndoManager.instance.Undo()).gameObject
		};
		// A single Loader object is shared: the manager and the data script both point at the same
		// object.
		manager.uiLoader = data.uiLoader = Go("Loader", canvas);
		data.uiGlobeLoading = Go("Globe Loading", canvas, false);
		data.uiContent = Go("Content", canvas);

		data.uiLoginWindow = Go("Login Window", canvas, false);
		// The listener is added after the login window exists, so the lambda captures a non-null
		// window. Running the canvas's "LoggedIn" action hides that window.
		onLogin.action.AddListener(() => data.uiLoginWindow.SetActive(false));
		Label(Button(data.uiLoginWindow, "Guest Button", data.GuestLogin).gameObject, "Guest Label", "gui.login.guest");
		Label(Button(data.uiLoginWindow, "Facebook Button", data.FBLogin).gameObject, "Facebook Label", "gui.login.facebook");

		// One window is both the theme window and the adventure window: picking a theme hides it on
		// every platform, and the themes button opens it again.
		manager.uiThemeWindow = data.uiThemeWindow = manager.uiAdventureWindow = Go("Adventure Window", canvas);
		Label(data.uiThemeWindow, "Themes Title", "gui.themes");
		SLAdventure adventure = manager.uiAdventureWindow.AddComponent<SLAdventure>();
		adventure.loader = Go("Adventure Loader", manager.uiAdventureWindow, false);
		adventure.loadingText = Add<Text>(manager.uiAdventureWindow, "Loading Text", false);
		// There are three theme buttons, with ids 1 to 3 and no challenges. Passing a null name to
		// Button puts the Button component on the theme button's own object rather than on a new
		// child.
		for (int id = 1; id <= 3; id++) {
			SLAdventureButton themeButton = Add<SLAdventureButton>(manager.uiAdventureWindow, "Theme " + id);
			themeButton.theme = new Theme { id = id, challenges = new Challenge[0] };
			themeButton.button = Button(themeButton.gameObject, null, themeButton.PlayTheme);
			themeButton.iconImage = Add<Image>(themeButton.gameObject, "Icon", false);
			themeButton.lockImage = Add<Image>(themeButton.gameObject, "Lock");
		}
		// The close button exists from the start but is hidden. Game.Click finds buttons only
		// among active objects, so "click closethemes" fails until something shows it.
		manager.uiAdventureWindowCloseButton = Button(data.uiThemeWindow, "Close Themes", () => data.uiThemeWindow.SetActive(false)).gameObject;
		manager.uiAdventureWindowCloseButton.SetActive(false);
		Button(hud, "Themes Button", () => data.uiThemeWindow.SetActive(true));

		// The buy-theme and challenge windows start inactive, and the manager keeps their scripts,
		// not only their objects.
		SLBuyThemeWindow buyTheme = manager.uiBuyThemeWindow = Add<SLBuyThemeWindow>(canvas, "Buy Theme Window", false);
		buyTheme.nameText = Add<Text>(buyTheme.gameObject, "Name");
		buyTheme.iconImage = Add<Image>(buyTheme.gameObject, "Icon");
		buyTheme.backgroundImage = Add<Image>(buyTheme.gameObject, "Background");
		Button(buyTheme.gameObject, "Buy Theme Button", buyTheme.BuyTheme);
		Button(buyTheme.gameObject, "Close Buy Theme", () => buyTheme.gameObject.SetActive(false));
		SLChallengeWindow challenges = manager.uiChallengeWindow = Add<SLChallengeWindow>(canvas, "Challenge Window", false);
		challenges.nameText = Add<Text>(challenges.gameObject, "Name");
		challenges.iconImage = Add<Image>(challenges.gameObject, "Icon");
		challenges.backgroundImage = Add<Image>(challenges.gameObject, "Background");
		challenges.challengesText = Add<Text>(challenges.gameObject, "Challenges");
		Button(challenges.gameObject, "Refresh Challenges", data.LoadCompletedChallenges);
		Button(challenges.gameObject, "Close Challenges", () => challenges.gameObject.SetActive(false));

		data.uiBuyWindow = Go("Buy Coins Window", canvas, false);
		Button(data.uiBuyWindow, "Buy 100 Coins", () => data.FBPurchase(100));
		Button(data.uiBuyWindow, "Close Buy Coins", () => data.uiBuyWindow.SetActive(false));
		data.uiPurchaseThankYou = Go("Purchase Thank You", canvas, false);
		data.uiPurchaseThankYouCoins = Add<Text>(data.uiPurchaseThankYou, "Coins Bought");
		Button(data.uiPurchaseThankYou, "Close Thank You", () => data.uiPurchaseThankYou.SetActive(false));

		SLCallToAction callToAction = Add<SLCallToAction>(canvas, "Call To Action", false);
		data.uiCallToAction = callToAction.gameObject;
		callToAction.tickOff = Sprite("Tick Off");
		callToAction.tickOn = Sprite("Tick On");
		// The field name is used as the script declares it. This Image is the child named "Profile
		// Picture".
		callToAction.lanvanixPritemexPP = Add<Image>(data.uiCallToAction, "Profile Picture");
		callToAction.tickReviewedOnPlayStore = Add<Image>(data.uiCallToAction, "Review Tick");
		callToAction.tickInvitedFriends = Add<Image>(data.uiCallToAction, "Invite Tick");
		callToAction.btnPlayStore = Button(data.uiCallToAction, "Play Store Button", () => data.OpenPlayStore(true));
		callToAction.btnFBInvite = Button(data.uiCallToAction, "Invite Button", () => data.FBInvite(true));
		callToAction.askLater = Button(data.uiCallToAction, "Ask Later Button", () => data.uiCallToAction.SetActive(false));
		callToAction.thankYou = Button(data.uiCallToAction, "Thank You Button", () => data.uiCallToAction.SetActive(false));
		// Only "Ask Later" is visible at first, and "Thank You" stays hidden until something
		// activates it.
		callToAction.thankYou.gameObject.SetActive(false);

		data.uiLangWindow = Go("Lang Window", canvas, false);
		USLangPanel langPanel = data.uiLangWindow.AddComponent<USLangPanel>();
		langPanel.langWindow = data.uiLangWindow;
		// The language button is a prefab rather than a live object. It gets a Button, an Image
		// and a "Label" child, presumably for the language panel to copy.
		langPanel.langButtonPrefab = Prefab<USLangButton>("Lang Button");
		langPanel.langButtonPrefab.gameObject.AddComponent<Button>().gameObject.AddComponent<Image>();
		Add<Text>(langPanel.langButtonPrefab.gameObject, "Label");
		// Each code must match a public field of USi18n. For a code with no such field, GetField
		// returns null and SetValue throws, which stops Build.
		foreach (string code in new[] { "en", "fr", "cs", "sk", "es", "de", "ru", "pt" })
			typeof(USi18n).GetField(code).SetValue(i18n, Sprite("Flag " + code));

		manager.settingsPanel = Go("Settings Panel", canvas, false);
		GameObject panel = manager.settingsPanel;
		Label(panel, "Settings Title", "gui.settings");
		settings.toggleMusic = Toggle(panel, "Music Toggle", v => settings.music = v, "gui.settings.music");
		settings.toggleSound = Toggle(panel, "Sound Toggle", v => settings.sound = v, "gui.settings.sound");
		settings.toggle3Card = Toggle(panel, "Three Card Toggle", v => settings.threeCard = v, "gui.settings.threecard");
		// These two toggles pass a null key, so they get no "Label" child.
		settings.toggleInfoBubbles = Toggle(panel, "Info Bubbles Toggle", v => settings.infoBubbles = v, null);
		settings.toggleSingleTap = Toggle(panel, "Single Tap Toggle", v => settings.singleTap = v, null);
		settings.mixer = new AudioMixer { name = "Mixer" };
		i18n.langSettingFlag = Button(panel, "Lang Flag", () => data.uiLangWindow.SetActive(true));
		data.uiNicknameInput = Add<InputField>(panel, "Nickname Input");
		data.uiNicknameInput.gameObject.AddComponent<USDataAware>().key = "nickname";
		Button(panel, "Check Nickname", data.CheckAvailableUserNickname);
		data.uiChangeNickTickOn = Go("Nickname Tick On", panel, false);
		data.uiChangeNickTickOff = Go("Nickname Tick Off", panel, false);
		data.uiChangeNickButton = Button(panel, "Change Nickname", data.UpdateUserNickname);
		// The foreach variable is new on each pass, so the "easy" button sets difficulty to "easy"
		// and not to the last level in the list.
		foreach (string level in new[] { "easy", "intermediate", "hard" }) Button(panel, level, () => data.difficulty = level);
		Button(panel, "Clear Cache", manager.ClearCache);
		Button(panel, "Reset Preferences", data.SafeDeletePrefs);
		Button(panel, "Share Game", data.FBShareGame);
		Button(panel, "Share Stats", data.FBShareStats);
		Button(panel, "Facebook Login", data.FBLogin);
		Button(panel, "Main Menu", () => manager.LoadScene("Main"));
		Button(panel, "Close Settings", () => manager.ShowSettings(false));
		Add<Text>(panel, "Build Label").text = "dev build";
		// ManifestInfoText is added to the same "Build Label" object, found again by the name Add
		// gave it. The text set just above is what it starts with.
		panel.transform.Find("Build Label").gameObject.AddComponent<ManifestInfoText>();

		manager.statsPanel = Go("Stats Panel", canvas, false);
		Label(manager.statsPanel, "Stats Title", "gui.stats");
		USStats stats = Add<USStats>(manager.statsPanel, "Top Scores");
		stats.entryPrefab = Prefab<SLScoreEntry>("Score Entry");
		stats.entryPrefab.scoreText = Add<Text>(stats.entryPrefab.gameObject, "Score");
		stats.entryPrefab.movesText = Add<Text>(stats.entryPrefab.gameObject, "Moves");
		stats.entryPrefab.timeText = Add<Text>(stats.entryPrefab.gameObject, "Time");
		stats.entryPrefab.gameObject.AddComponent<Image>();
		// White for even rows and light grey for odd rows. The leaderboard copies both colours
		// below, so the two lists match.
		stats.evenRowColor = new Color(1, 1, 1);
		stats.oddRowColor = new Color(0.9f, 0.9f, 0.9f);
		Label(manager.statsPanel, "Leaderboard Title", "gui.leaderboard");
		USLeaderboard leaderboard = Add<USLeaderboard>(manager.statsPanel, "Leaderboard");
		leaderboard.loadingImage = Add<Image>(manager.statsPanel, "Leaderboard Loading", false);
		leaderboard.entryPrefab = Prefab<SLLeaderboardEntry>("Leaderboard Entry");
		leaderboard.entryPrefab.rankText = Add<Text>(leaderboard.entryPrefab.gameObject, "Rank");
		leaderboard.entryPrefab.nicknameText = Add<Text>(leaderboard.entryPrefab.gameObject, "Nickname");
		leaderboard.entryPrefab.scoreText = Add<Text>(leaderboard.entryPrefab.gameObject, "Score");
		leaderboard.entryPrefab.gameObject.AddComponent<Image>();
		leaderboard.evenRowColor = stats.evenRowColor;
		leaderboard.oddRowColor = stats.oddRowColor;
		Button(manager.statsPanel, "Leaderboard Button", () => data.GetLeaderboard("best"));
		Button(manager.statsPanel, "Close Stats", () => manager.ShowStats(false));

		manager.wonPanel = Add<SLPanelWin>(canvas, "Win Panel", false);
		Label(manager.wonPanel.gameObject, "Win Title", "gui.win");
		// The won panel starts hidden. Its final score text shows the "lastWonFinalScore" data
		// key.
		Add<Text>(manager.wonPanel.gameObject, "Final Score").gameObject.AddComponent<USDataAware>().key = "lastWonFinalScore";

		USLayout layout = Go("Layout").AddComponent<USLayout>();
		layout.sceneRoot = table;
		layout.uiPortrait = portrait;
		layout.uiLandscape = landscape;
		// The layout and the manager receive prefabs here; the piles and cards are made from them
		// later.
		layout.dynamicContainerPrefab = Container();
		manager.animatableCardPrefab = Card();
		// Five prefabs are recorded in this Build: the language button, score entry, leaderboard
		// entry, container and card. Clearing the list afterwards stops a second Build from
		// marking them again.
		prefabs.ForEach(Engine.MakeAsset);
		prefabs.Clear();
	}

	/// <summary>"Animatable Card" > "Card" > "CardBack", "FaceSmall", "Value".</summary>
	static USAnimatableCard Card() {
		// The BoxCollider on the root is what makes the card a target for mouse and trigger
		// messages. The visible parts sit under the "Card" child.
		USAnimatableCard prefab = Prefab<USAnimatableCard>("Animatable Card");
		prefab.gameObject.AddComponent<BoxCollider>();
		GameObject card = Go("Card", prefab.gameObject);
		card.AddComponent<Renderer>();
		card.AddComponent<Animator>();
		card.AddComponent<USScaledCard>();
		card.AddComponent<USCard>();
		foreach (string part in new[] { "CardBack", "FaceSmall", "Value" }) Add<Renderer>(card, part);
		return prefab;
	}

	/// <summary>"Card Holder", "Place Holder", "Drop Zone" > "DropZonePulser", the particles and a sound.</summary>
	static USDynamicContainer Container() {
		// Game.Target looks up "Place Holder" for an empty pile, and Game.Drag looks up "Drop
		// Zone" and its Collider. Those child names must stay as they are.
		USDynamicContainer prefab = Prefab<USDynamicContainer>("Dynamic Container");
		prefab.gameObject.AddComponent<AudioSource>();
		// As with the theme, each public Material field gets a material named after the field.
		foreach (FieldInfo f in typeof(USDynamicContainer).GetFields())
			if (f.FieldType == typeof(Material)) f.SetValue(prefab, new Material { name = f.Name });
		Go("Card Holder", prefab.gameObject);
		GameObject placeHolder = Go("Place Holder", prefab.gameObject);
		placeHolder.AddComponent<Renderer>();
		placeHolder.AddComponent<BoxCollider>();
		placeHolder.AddComponent<USScaledCard>();
		placeHolder.AddComponent<USPlaceholder>();
		GameObject dropZone = Go("Drop Zone", prefab.gameObject);
		// The drop zone carries its tag so code that checks for "DropZone" can tell it from other
		// colliders.
		dropZone.tag = "DropZone";
		dropZone.AddComponent<BoxCollider>();
		dropZone.AddComponent<USDropZone>();
		Add<Animator>(dropZone, "DropZonePulser");
		prefab.particlesStars = Add<ParticleSystem>(prefab.gameObject, "Particles Stars");
		prefab.particlesFaces = Add<ParticleSystem>(prefab.gameObject, "Particles Faces");
		prefab.particlesStars.gameObject.AddComponent<Renderer>();
		prefab.particlesFaces.gameObject.AddComponent<Renderer>();
		return prefab;
	}

	/// <summary>
	/// Prefab fills this list and Build empties it, so it holds entries only while a Build is
	/// running.
	/// </summary>
	static List<GameObject> prefabs = new List<GameObject>();

	/// <summary>A prefab's root; Build marks the finished prefabs as assets.</summary>
	static T Prefab<T>(string name) where T : Component {
		GameObject prefab = Go(name);
		prefabs.Add(prefab);
		return prefab.AddComponent<T>();
	}

	static GameObject Go(string name, GameObject parent = null, bool active = true) {
		GameObject go = new GameObject(name);
		// Passing false keeps the child's local position and scale at their defaults instead of
		// preserving its world placement.
		if (parent != null) go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	static T Add<T>(GameObject parent, string name, bool active = true) where T : Component {
		// With a null name the component goes onto the parent itself. Button relies on this for
		// the theme buttons.
		return (name == null ? parent : Go(name, parent, active)).AddComponent<T>();
	}

	static Text Label(GameObject parent, string name, string key) {
		Text text = Add<Text>(parent, name);
		text.gameObject.AddComponent<USi18nAware>().key = key;
		return text;
	}

	static Button Button(GameObject parent, string name, UnityAction onClick) {
		Button button = Add<Button>(parent, name);
		// Every button also gets an Image, so it has a graphic.
		button.gameObject.AddComponent<Image>();
		button.onClick.AddListener(onClick);
		return button;
	}

	static Toggle Toggle(GameObject parent, string name, UnityAction<bool> changed, string key) {
		Toggle toggle = Add<Toggle>(parent, name);
		toggle.onValueChanged.AddListener(changed);
		// The label child is always called "Label", so toggles with a key get the same layout as
		// the language button prefab.
		if (key != null) Label(toggle.gameObject, "Label", key);
		return toggle;
	}

	static AudioClip Clip(string name) { return new AudioClip { name = name }; }
	/// <summary>
	/// A 2x2 texture with a full-size rectangle and a centred pivot; only the name tells these
	/// sprites apart.
	/// </summary>
	static Sprite Sprite(string name) {
		Sprite sprite = UnityEngine.Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
		sprite.name = name;
		return sprite;
	}
}
