/*
 * Keeps the player's key-value state in an in-memory dictionary mirrored to PlayerPrefs, and talks
 * to a backend REST API under the "/sl/api/" prefix through SLNetworkManager callbacks. Startup
 * runs through the instance getter. Init fetches server info, then InitData either registers a new
 * backend user or loads the stored one through OnPlayerLoaded. Meanwhile WaitForLoginCR holds the
 * loader until the loggedIn flag is set by guest login, by a Facebook login that does not end
 * logged in, or by the backend Facebook login. Facebook login, sharing, invites and canvas
 * payments chain through SDK callbacks into backend calls, and each SetValue fires a
 * "DataChanged_<key>" event through USEventManager. Requests that name a user read "userId" when
 * they are built, so they depend on registration or login having stored it.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The error text in instance expects exactly one active USData in the scene; other scripts reach
/// it through instance.
/// </summary>
public class USData : MonoBehaviour {
    /// <summary>
    /// Scene objects this class shows or hides itself. For example, uiLoader is shown during
    /// Facebook login and hidden by WaitForLoginCR, and uiBuyWindow is reopened on insufficient
    /// coins and closed after a validated purchase.
    /// </summary>
    public GameObject uiThemeWindow;
    public GameObject uiBuyWindow;
    public GameObject uiPurchaseThankYou;
    public GameObject uiLoginWindow;
    public GameObject uiGlobeLoading;
    public GameObject uiContent;
    public GameObject uiCallToAction;
    public GameObject uiLoader;
    public GameObject uiLangWindow;
    public UnityEngine.UI.Text uiPurchaseThankYouCoins;
    
    /// <summary>
    /// CheckAvailableUserNickname drives the two tick objects and the button's interactable state
    /// from the server's answer, and UpdateUserNickname sends the input's text.
    /// </summary>
    public InputField uiNicknameInput;
    public GameObject uiChangeNickTickOn;
    public GameObject uiChangeNickTickOff;
    public Button uiChangeNickButton;

    /// <summary>
    /// Assigned in FBAuthCallback after a successful SDK login; FBLoginBackend reads
    /// AccessToken.CurrentAccessToken directly instead of this field.
    /// </summary>
    public AccessToken accessToken;

    /// <summary>
    /// Filled by FBGetAvatar and announced with the AvatarLoaded event.
    /// </summary>
    public Sprite avatar;

    /// <summary>
    /// Static so the field initializers below can build routes from it; every backend URL is
    /// server, then this prefix, then the route.
    /// </summary>
    private static string prefix = "/sl/api/";

    /// <summary>
    /// Null until Init's server info request parses. FBLoginCR waits on it, and the Facebook app id
    /// and the canvas payment base URL are read from it.
    /// </summary>
    public ServerInfoDto serverInfo;

    public LangPack[] langs;

    private string registerUrl = prefix + "login/register";
    private string serverInfoUrl = prefix + "public/serverinfo";

    /// <summary>
    /// LoadStaticImageCR and FBInvite append relative paths directly to this value, with no
    /// separator added.
    /// </summary>
    private string staticContent {
        get {
            return SLServerInfo.instance.staticContent;
        }
    }

    private string server {
        get {
            return SLServerInfo.instance.server;
        }
    }

    private SLNetworkManager net {
        get { return SLNetworkManager.instance; }
    }

    /// <summary>
    /// Parsed from the stored string on each read. "numgamescompleted" has no default, so GetValue
    /// returns null before data arrives, and Convert.ToInt32 turns null into 0.
    /// </summary>
    public int NumGamesCompleted {
        get
        {
            return System.Convert.ToInt32(GetValue("numGamesCompleted"));
        }
    }

    /// <summary>
    /// Keys are lower-cased, so "userId" and "userid" name the same entry in both the dictionary
    /// and PlayerPrefs. The event name uses the lower-cased key: SetValue("bestScore", "10") fires
    /// "DataChanged_bestscore". Pass triggerEvent false to store without notifying listeners.
    /// </summary>
    public void SetValue(string key, string value, bool triggerEvent = true) {
        key = key.ToLower();
        data[key] = value;
        PlayerPrefs.SetString(key, value);
        if (triggerEvent)
            USEventManager.TriggerEvent("DataChanged_" + key);
    }

    /// <summary>
    /// Looks in three layers in order: in-memory data, then PlayerPrefs, then DEFAULT_VALUES. An
    /// empty value counts as missing at each step, so an empty stored "lang" falls through to "en".
    /// A key found nowhere returns null, because TryGetValue sets its out value to null on a miss.
    /// Values found in PlayerPrefs are not copied into data.
    /// </summary>
    public string GetValue(string key) {
        key = key.ToLower();
        string value;
        data.TryGetValue(key, out value);
        if (value == null || value == string.Empty)
            value = PlayerPrefs.GetString(key);
        if (value == null || value == string.Empty)
            DEFAULT_VALUES.TryGetValue(key, out value);

        return value;
    }

    /// <summary>
    /// Polled every frame by WaitForLoginCR. It is set by GuestLogin, by FBAuthCallback when the
    /// SDK login does not end logged in, and by FBLoginBackend after a parsed response. Nothing
    /// here sets it back to false.
    /// </summary>
    private bool loggedIn;

    public WinningShuffleDto winningShuffles;

    private static USData _instance;

    /// <summary>
    /// First layer consulted by GetValue; SetValue writes it with lower-cased keys.
    /// </summary>
    public IDictionary<string, string> data = new Dictionary<string, string>();
    /// <summary>
    /// Filled by GetThemes, keyed by theme id. A later load overwrites entries with the same id but
    /// keeps ids missing from the new list.
    /// </summary>
    public IDictionary<int, Theme> themes = new Dictionary<int, Theme>();

    /// <summary>
    /// A plain list, so an id delivered by both OnPlayerLoaded and LoadCompletedChallenges appears
    /// twice.
    /// </summary>
    public List<int> completedChallenges = new List<int>();

    /// <summary>
    /// Last fallback for GetValue, filled in Init with coins "0", lang "en" and difficulty "easy";
    /// PlayerPrefs.DeleteAll leaves it untouched.
    /// </summary>
    private IDictionary<string, string> DEFAULT_VALUES = new Dictionary<string, string>();

    public Dictionary<string, Sprite> langFlags = new Dictionary<string, Sprite>();

    /// <summary>
    /// The first access finds the scene component and runs Init on it, which starts the server info
    /// request and the whole login sequence. Later accesses return the cached component.
    /// </summary>
    public static USData instance {
        get {
            if (!_instance) {
                _instance = FindObjectOfType(typeof(USData)) as USData;

                if (!_instance) {
                    Debug.LogError("There needs to be one active USData script on a GameObject in your scene.");
                }

                _instance.Init();
            }
            return _instance;
        }
    }

    void Awake() {
    }

    /// <summary>
    /// If nothing has read instance yet, reading it here forces the lookup and Init, so startup
    /// begins no later than this component's Start.
    /// </summary>
    void Start() {
        if (_instance == null) {
            Debug.Log(instance.name);
        }
    }

    public bool ForceLandscape {
        get {
            return false;
        }
    }

    /// <summary>
    /// Reads the two identity values before the wipe, then writes them back to both data and
    /// PlayerPrefs. Other keys are gone from PlayerPrefs but stay readable through the in-memory
    /// data dictionary, which DeleteAll does not clear.
    /// </summary>
    public void SafeDeletePrefs() {
        var userId = GetValue("userId");
        var jwtToken = GetValue("jwtToken");
        PlayerPrefs.DeleteAll();
        SetValue("userId", userId);
        SetValue("jwtToken", jwtToken);
    }

    /// <summary>
    /// Opens the store listing through the market: URI scheme and records an "openPlayStore"
    /// counter. When asked, it also marks the review call to action as done on the backend.
    /// </summary>
    public void OpenPlayStore(bool completeCallToAction = false) {
        Application.OpenURL("market://details?id=za.co.elralix.solitairelounge");
        IncrCounter("openPlayStore");
        if (completeCallToAction)
            CompleteCallToAction(USConstants.CALL_TO_ACTION_PLAY_STORE_REVIEW);
    }

    /// <summary>
    /// Same parse as NumGamesCompleted. "level" has no default, so it reads 0 until initial data or
    /// a score response stores it.
    /// </summary>
    public int GetUserLevel() {
        return System.Convert.ToInt32(GetValue("level"));
    }


    /// <summary>
    /// Runs from the instance getter, and again from OnPlayerLoaded when the backend reports
    /// NO_SUCH_USER. Defaults are set first so that later reads of coins, lang and difficulty fall
    /// back to them.
    /// </summary>
    private void Init() {
        DEFAULT_VALUES["coins"] = "0";
        DEFAULT_VALUES["lang"] = "en";
        DEFAULT_VALUES["difficulty"] = "easy";

        IncrCounter("init");

        // On Android and in the Windows editor, a player with no stored Facebook id sees the login
        // window, and a Facebook player sees the loader, which WaitForLoginCR later hides.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor) {
            if (!IsFBUser()) {
                uiLoginWindow.SetActive(true);
            } else {
                uiLoader.SetActive(true);
            }
        }

        Debug.Log("Getting server info");
        // Server info gates the rest of startup: only a parsed response starts WaitForLoginCR and
        // InitData. A null parse raises an "error" event and login goes no further; transport
        // failures only reach DefaultErrorHandler.
        net.Send(UnityWebRequest.Get(server + serverInfoUrl), delegate (DownloadHandler dh) {
            var info = JsonUtility.FromJson<ServerInfoDto>(dh.text);
            Debug.Log("Got server info " + info);
            if (info != null) {
                this.serverInfo = info;
                StartCoroutine(WaitForLoginCR());
                InitData();
            } else {
                USEventManager.TriggerEvent("error", "Failed to get server info");
            }
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// Setting stores the value locally, fires DataChanged_difficulty and posts it to the backend.
    /// Reading defaults to "easy".
    /// </summary>
    public string difficulty {
        get {
            return GetValue("difficulty");
        }
        set {
            SetValue("difficulty", value);
            UpdateUserDifficulty(value);
        }
    }

    /// <summary>
    /// Checks loggedIn once per frame, then hides the loader and announces "LoggedIn". One instance
    /// is started for each successful server info response.
    /// </summary>
    IEnumerator WaitForLoginCR() {
        while (!loggedIn) {
            yield return null;
        }
        uiLoader.SetActive(false);
        USEventManager.TriggerEvent("LoggedIn");
    }


    /// <summary>
    /// Shared failure callback for every request here. It only logs, so a failed request shows
    /// nothing to the player and is not retried.
    /// </summary>
    void DefaultErrorHandler(UnityWebRequest www, string error, string errorHeader, System.Exception ex) {
        Debug.LogError("Failed to call webserver " + www.url + "  error=" + error + " errorHeader=" + errorHeader + (ex == null ? string.Empty : " exception=" + ex.Message));
    }

    /// <summary>
    /// Checks PlayerPrefs only, not the in-memory data, after lower-casing the key.
    /// </summary>
    public bool HasKey(string key) {
        return PlayerPrefs.HasKey(key.ToLower());
    }

    /// <summary>
    /// Starts the theme download, records the screen dpi, then branches on whether a userid was
    /// ever stored. A stored user is loaded with OnPlayerLoaded, after a Facebook login is started
    /// when a Facebook id key exists, or on WebGL when it does not. A first run registers a new
    /// backend user, which then loads the player itself. FBLoginBackend also reruns this when
    /// Facebook login maps to a different user id.
    /// </summary>
    void InitData() {
        Debug.Log("Initializing Data");
        GetThemes();

        SetValue("dpi", Screen.dpi.ToString());

        if (HasKey("userid")) {
            if (HasKey("fbuserid")) {
                var fbuserid = GetValue("fbuserid");
                if (fbuserid != string.Empty) {
                    Debug.Log("Is facebook user [" + fbuserid + "]");
                    FBLogin();
                }
            } else {
                if (Application.platform == RuntimePlatform.WebGLPlayer) {
                    FBLogin();
                }
            }
            OnPlayerLoaded();
        } else {
            BackendRegisterNewUser();
        }
    }

    /// <summary>
    /// Marks the session logged in right after calling AnonLogin, which releases WaitForLoginCR.
    /// </summary>
    public void GuestLogin() {
        SLFirebase.instance.AnonLogin();
        loggedIn = true;
    }

    /// <summary>
    /// Fetches the player's stored profile from initialdata and copies each field into the value
    /// store, so each field fires its own DataChanged event.
    /// </summary>
    void OnPlayerLoaded() {
        string url = string.Format("{0}{1}users/{2}/initialdata", server, prefix, GetValue("userId"));
        Debug.Log("Stats url: " + url);

        net.Send(UnityWebRequest.Get(url), delegate (DownloadHandler dh) {
            Debug.Log("Got player initialdata: " + dh.text);
            var playerInitialDataDto = JsonUtility.FromJson<PlayerInitialDataDto>(dh.text);
            if (playerInitialDataDto != null) {
                if (playerInitialDataDto.error != null && playerInitialDataDto.error != string.Empty) {
                    // The stored userId is unknown to the backend. PlayerPrefs are cleared and
                    // Init runs again, and this time InitData reaches BackendRegisterNewUser
                    // because HasKey finds no userid. Init also sends a second server info
                    // request.
                    if (playerInitialDataDto.error == "NO_SUCH_USER") {
                        PlayerPrefs.DeleteAll();
                        Init();
                        Debug.Log(playerInitialDataDto.errorMessage);
                        USEventManager.TriggerEvent("error", USi18n.instance.GetValue("error.initialdata.no_such_user"));
                    } else {
                        Debug.Log("Failed loading user " + playerInitialDataDto.error + " " + playerInitialDataDto.errorMessage);
                        USEventManager.TriggerEvent("error", USi18n.instance.GetValue("error.initialdata.loading"));
                    }
                } else {
                    SetValue("bestScore", playerInitialDataDto.bestScore.ToString());
                    SetValue("bestMoves", playerInitialDataDto.bestMoves.ToString());
                    SetValue("bestTime", playerInitialDataDto.bestTime.ToString());
                    SetValue("level", playerInitialDataDto.level.ToString());
                    SetValue("xp", playerInitialDataDto.xp.ToString());
                    SetValue("levelUpProgress", playerInitialDataDto.levelUpProgress.ToString());
                    SetValue("numGamesCompleted", playerInitialDataDto.numGamesCompleted.ToString());
                    SetValue("coins", playerInitialDataDto.coins.ToString());
                    // An empty lang is stored as given, but GetValue then falls back to "en"; the
                    // language window opens so the player can choose.
                    SetValue("lang", playerInitialDataDto.lang);
                    if (playerInitialDataDto.lang == null || playerInitialDataDto.lang == string.Empty)
                        uiLangWindow.SetActive(true);
                    SetValue("difficulty", playerInitialDataDto.difficulty);
                    SetValue("nickname", playerInitialDataDto.nickname);
                    // Starts as the localized guest label and is replaced by first and last name
                    // only when the backend returns a Facebook id.
                    var fbUserDisplayName = USi18n.instance.GetValue("gui.guest");

                    if (playerInitialDataDto.fbUserId != null && playerInitialDataDto.fbUserId != string.Empty) {
                        Debug.Log("GetPlayerInitialDataCR: Is FB user");
                        SetValue("fbUserId", playerInitialDataDto.fbUserId);
                        SetValue("firstName", playerInitialDataDto.firstName);
                        SetValue("lastName", playerInitialDataDto.lastName);
                        fbUserDisplayName = playerInitialDataDto.firstName + " " + playerInitialDataDto.lastName;
                    } else {
                        Debug.Log("Not a facebook user");
                        // On WebGL, a player without a Facebook id is sent into Facebook login.
                        if (Application.platform == RuntimePlatform.WebGLPlayer) {
                            Debug.Log("Not a facebook user, web platform found, force login");
                            FBLogin();
                        }
                    }

                    SetValue("userDisplayName", fbUserDisplayName);

                    // Ownership and completion are kept as per-id flag keys; for example, theme 7
                    // becomes "ownstheme_7" = "true" after lower-casing.
                    foreach (var themeId in playerInitialDataDto.themeIds) {
                        SetValue("OwnsTheme_" + themeId, "true");
                        Debug.Log("OwnsTheme " + themeId);
                    }

                    foreach (var id in playerInitialDataDto.challengeIds) {
                        completedChallenges.Add(id);
                        SetValue("CompletedChallenge_" + id, "true");
                        Debug.Log("CompletedChallenge " + id);
                    }

                    // Minutes before the colon and seconds padded to two digits, the same layout
                    // as FormatTime; an integer 125 gives "2:05".
                    SetValue("bestTimeFormatted", string.Format("{0}:{1:00}", playerInitialDataDto.bestTime / 60, playerInitialDataDto.bestTime % 60));
                }
            } else {
                USEventManager.TriggerEvent("error", USi18n.instance.GetValue("error.initialdata.loading"));
            }
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// Shows the panel only after at least 10 completed games, and only while an applicable action
    /// is still open: the store review on Android and the Facebook invite for Facebook players. An
    /// Android player with 12 games who has already reviewed and has no Facebook id sees nothing.
    /// </summary>
    public void CallToAction() {
        var showCallToAction = false;
        if (Application.platform == RuntimePlatform.Android) {
            showCallToAction |= GetValue("CompletedCallToAction_PLAY_STORE_REVIEW") != "true";
        }

        if (IsFBUser()) {
            showCallToAction |= GetValue("CompletedCallToAction_FB_ANDROID_APP_INVITE") != "true";
        }

        if (showCallToAction) {
            var numGamesCompleted = System.Convert.ToInt32(GetValue("numGamesCompleted"));
            if (numGamesCompleted >= 10)
                uiCallToAction.SetActive(true);
        }
    }

    /// <summary>
    /// Sets the same per-id flags as OnPlayerLoaded from a separate endpoint; ids are appended to
    /// completedChallenges even if already present.
    /// </summary>
    public void LoadCompletedChallenges() {
        string url = string.Format("{0}{1}users/{2}/challenges", server, prefix, GetValue("userId"));
        Debug.Log("Challenge url: " + url);
        net.Send(UnityWebRequest.Get(url), delegate (DownloadHandler dh) {
            Debug.Log("Got player completed challenges: " + dh.text);
            var dto = JsonUtility.FromJson<PlayerCompletedChallengesDto>(dh.text);
            if (dto != null) {
                foreach (var id in dto.challengeIds) {
                    completedChallenges.Add(id);
                    SetValue("CompletedChallenge_" + id, "true");
                    Debug.Log("CompletedChallenge " + id);
                }
            } else {
                USEventManager.TriggerEvent("error", USi18n.instance.GetValue("error.player.challenges.loading"));
            }
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// Reads only the local flag, which becomes "true" once CompleteCallToAction's request
    /// succeeds.
    /// </summary>
    public bool CompletedCallToAction(string callToAction) {
        return GetValue("CompletedCallToAction_" + callToAction) == "true";
    }

    /// <summary>
    /// The local flag is written only in the success callback, so after a failed PUT the action
    /// stays open and CallToAction can show it again.
    /// </summary>
    public void CompleteCallToAction(string action) {
        string url = string.Format("{0}{1}users/{2}/callToActions", server, prefix, GetValue("userId"));
        Debug.Log("Call to action url: " + url);
        net.Send(UnityWebRequest.Put(url, JsonUtility.ToJson(new CallToActionDto(action))), delegate (DownloadHandler dh) {
            Debug.Log("Got player completed call to action: " + dh.text);
            SetValue("CompletedCallToAction_" + action, "true");
        }, DefaultErrorHandler);
    }

    //Takes path to image relative to the static content root
    public void LoadStaticImage(string path, UnityEngine.Events.UnityAction<Sprite> callback) {
        StartCoroutine(LoadStaticImageCR(path, callback));
    }

    /// <summary>
    /// Tries the cache file under persistentDataPath/cache/imageCache/&lt;path&gt; first. Otherwise
    /// it downloads staticContent + path and writes the result back to the cache. The callback gets
    /// a sprite with a centered pivot; if both cache and download fail, the callback is never
    /// invoked.
    /// </summary>
    IEnumerator LoadStaticImageCR(string path, UnityAction<Sprite> callback) {
        // Starts empty; LoadImage resizes it to the cached image, or the downloaded texture
        // replaces it.
        Texture2D tex = new Texture2D(0, 0, TextureFormat.RGB24, false);
        var loadedFromCache = false;
        var cachePath = Application.persistentDataPath + "/cache/imageCache/" + path;
        // A missing or unreadable cache file lands in the catch and simply leads to the download
        // path.
        try {
            var cache = File.ReadAllBytes(cachePath);
            tex.LoadImage(cache);
            loadedFromCache = true;
            Debug.Log(path + " loaded from cache");
        } catch (System.Exception ex) {
            Debug.Log(path + " failed to load from cache " + ex.Message);
        }

        var loadedFromWeb = false;
        if (loadedFromCache == false) {
            string url = staticContent + path;
            WWW www = new WWW(url);
            yield return www;
            if (www.error != null) {
                Debug.Log("Error loading static image " + url + " :" + www.error);
            } else {
                tex = www.texture;
                loadedFromWeb = true;
            }
        }

        if (loadedFromWeb) {
            // The cached bytes are the PNG encoding of the decoded texture, not the bytes as
            // downloaded.
            byte[] bytes = tex.EncodeToPNG();
            Debug.Log("Image bytes " + bytes.Length);
            try {
                // Creates the cache subdirectories before the first write of a file. Write
                // failures are only logged, and the sprite is still delivered.
                var fileInfo = new FileInfo(cachePath);
                if (!fileInfo.Exists) {
                    Directory.CreateDirectory(fileInfo.Directory.FullName);
                }
                File.WriteAllBytes(cachePath, bytes);
                Debug.Log(path + " saved to cache");
            } catch (System.Exception ex) {
                Debug.Log("Failed to cache " + path + ": " + ex.Message);
            }
        }

        if (loadedFromCache || loadedFromWeb) {
            callback(Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)));
        }
    }

    /// <summary>
    /// Asks the backend for a new user id and token, stores both, then loads the new player's
    /// initial data. A null parse raises an error event and ends the chain.
    /// </summary>
    void BackendRegisterNewUser() {
        Debug.Log("Registering new backend user");

        net.Send(UnityWebRequest.Get(server + registerUrl), delegate (DownloadHandler dh) {
            var reg = JsonUtility.FromJson<RegisterDto>(dh.text);
            Debug.Log("Registration success UserId: " + (reg != null ? reg.userId.ToString() : string.Empty));
            if (reg != null) {
                SetValue("userId", reg.userId.ToString());
                SetValue("jwtToken", reg.jwtToken);
                USEventManager.TriggerEvent("info", USi18n.instance.GetValue("info.login.register.success"));
                OnPlayerLoaded();
            } else {
                USEventManager.TriggerEvent("error", USi18n.instance.GetValue("error.register.backend.failed"));
            }
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// Asks for one random winning shuffle, with easiest sent as bool.ToString ("True" or "False"),
    /// True only while no game has been completed. The callback gets null if the body does not
    /// parse, and is not called on a transport failure.
    /// </summary>
    public void LoadExperienceManagedWinningShuffle(UnityAction<WinningShuffle> callback) {
        Debug.Log("Loading random winning shuffles");

        net.Send(UnityWebRequest.Get(server + prefix + "public/winningshuffles/random?easiest=" + (NumGamesCompleted == 0)), delegate (DownloadHandler dh) {
            Debug.Log("Winning shuffle result " + dh.text);
            
            var shuffle = JsonUtility.FromJson<WinningShuffle>(dh.text);
            if (shuffle != null) {
                callback(shuffle);
            } else {
                callback(null);
            }
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// Sends a metric and ignores the reply. The type is prefixed with the runtime platform name:
    /// "init" on Android is sent as "Android.init".
    /// </summary>
    public void IncrCounter(string type) {
        type = Application.platform + "." + type;
        string url = string.Format("{0}{1}users/{2}/counters?type={3}", server, prefix, GetValue("userId"), type);
        net.Send(UnityWebRequest.Get(url), delegate (DownloadHandler dh) {
            Debug.Log("Sent metric " + dh.text);
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// Reports a finished game with the current shuffle and the dealt winning shuffle's id, or 0 if
    /// none. The cast keeps whole seconds, so 93.8 becomes 93. Server values replace local xp,
    /// level and game count, and top scores reload after any response, parsed or not.
    /// </summary>
    public void SendScore(int score, int moves, float time, int themeId) {
        long winningShuffleId = 0;
        if (USManager.instance.winningShuffle != null)
            winningShuffleId = USManager.instance.winningShuffle.winningShuffleId;
        var scoreDto = new ScoreDto(score, moves, (int)time, themeId, USSettings.instance.threeCard, USManager.instance.ShuffleToString(), winningShuffleId, USData.instance.difficulty);
        string url = string.Format("{0}{1}users/{2}/scores", server, prefix, GetValue("userId"));
        net.Send(UnityWebRequest.Put(url, JsonUtility.ToJson(scoreDto)), delegate (DownloadHandler dh) {
            var response = JsonUtility.FromJson<AddScoreResponseDto>(dh.text);
            if (response != null) {
                SetValue("xp", response.xp.ToString());
                SetValue("level", response.level.ToString());
                SetValue("levelUpProgress", response.levelUpProgress.ToString());
                SetValue("lastWonFinalScore", response.finalScore.ToString());
                SetValue("numGamesCompleted", response.numGamesCompleted.ToString());
                // Both events fire only when the response reports a level-up.
                if (response.levelUp) {
                    USEventManager.TriggerEvent("Scored", response.finalScore);
                }
                if (response.levelUp) {
                    USEventManager.TriggerEvent("LevelUp");
                }
            } else {
                Debug.LogError("Failed to parse add score response");
            }
            GetTopScores();
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// Publishes the parsed ScoresDto to listeners through "TopScoresLoaded"; nothing is stored
    /// here.
    /// </summary>
    public void GetTopScores() {
        string url = string.Format("{0}{1}users/{2}/scores/top", server, prefix, GetValue("userId"));
        net.Send(UnityWebRequest.Get(url), delegate (DownloadHandler dh) {
            Debug.Log("Got player top scores: " + dh.text);
            var scores = JsonUtility.FromJson<ScoresDto>(dh.text);
            if (scores != null) {
                USEventManager.TriggerEvent("TopScoresLoaded", scores);
                USEventManager.TriggerEvent("info", USi18n.instance.GetValue("info.scores.loaded"));
            } else {
                USEventManager.TriggerEvent("error", USi18n.instance.GetValue("error.scores.loading"));
            }
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// Fires LeaderboardLoading before the request so listeners can show progress. The name goes
    /// into the path as given: users/42/leaderboard/weekly/aroundMe for user 42 and name "weekly".
    /// </summary>
    public void GetLeaderboard(string name) {
        USEventManager.TriggerEvent("LeaderboardLoading");
        USEventManager.TriggerEvent("info", USi18n.instance.GetValue("info.leaderboard.started"));
        string url = string.Format("{0}{1}users/{2}/leaderboard/{3}/aroundMe", server, prefix, GetValue("userId"), name);
        net.Send(UnityWebRequest.Get(url), delegate (DownloadHandler dh) {
            Debug.Log("Got leaderboard: " + dh.text);
            var lb = JsonUtility.FromJson<LeaderboardDto>(dh.text);
            if (lb != null) {
                USEventManager.TriggerEvent("LeaderboardLoaded", lb);
            } else {
                USEventManager.TriggerEvent("error", USi18n.instance.GetValue("error.leaderboard.loading"));
            }
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// 125 gives "2:05" and 59 gives "0:59".
    /// </summary>
    string FormatTime(int seconds) {
        return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
    }

    /// <summary>
    /// The raw JSON is stored under "themes" so it persists in PlayerPrefs, and each theme is
    /// indexed by id before "ThemesLoaded" fires. The try also catches exceptions from listeners
    /// and from a null theme list, and reports them as a themes error.
    /// </summary>
    public void GetThemes() {
        string url = string.Format("{0}{1}themes", server, prefix);
        Debug.Log("Themes url: " + url);
        net.Send(UnityWebRequest.Get(url), delegate (DownloadHandler dh) {
            Debug.Log("Got themes: " + dh.text);
            try {
                var tf = JsonUtility.FromJson<ThemeDto>(dh.text);
                if (tf != null) {
                    SetValue("themes", dh.text);
                    foreach (var t in tf.themes) {
                        themes[t.id] = t;
                    }
                    USEventManager.TriggerEvent("ThemesLoaded", tf);
                } else {
                    Debug.Log("Failed parsing themes");
                    USEventManager.TriggerEvent("error", USi18n.instance.GetValue("error.themes.loading"));
                }
            } catch (System.Exception ex) {
                Debug.Log("Failed loading themes " + ex.Message);
                USEventManager.TriggerEvent("error", string.Format("{0}: {1}", USi18n.instance.GetValue("error.themes.loading"), ex.Message));
            }
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// The backend decides the purchase, and on success the ownership flag and the new coin balance
    /// come from its response. INSUFFICIENT_COINS reopens the buy window; other errors show the
    /// backend's message directly.
    /// </summary>
    public void BuyTheme(int themeId) {
        string url = string.Format("{0}{1}users/{2}/buyTheme/{3}", server, prefix, GetValue("userId"), themeId);
        Debug.Log("Buy theme url: " + url);
        net.Send(UnityWebRequest.Get(url), delegate (DownloadHandler dh) {
            Debug.Log("Buy theme response from backend " + dh.text);
            var btr = JsonUtility.FromJson<BuyThemeResponseDto>(dh.text);
            if (btr != null) {
                Debug.Log("Got buy theme response from backend " + btr);
                if (btr.error == false) {
                    SetValue("OwnsTheme_" + btr.themeId, "true");
                    SetValue("coins", btr.newBalance.ToString());
                    Debug.Log("Theme " + btr.themeId + " bought successfully, thank you!");
                } else {
                    Debug.Log("Buying theme failed: " + btr.errorType + ", " + btr.errorMessage);
                    if (btr.errorType == "INSUFFICIENT_COINS") {
                        USEventManager.TriggerEvent("error", USi18n.instance.GetValue("error.buy.theme.insufficient_coins"));
                        uiBuyWindow.SetActive(true);
                    } else {
                        USEventManager.TriggerEvent("error", btr.errorMessage);
                    }
                }
            } else {
                USEventManager.TriggerEvent("error", string.Format("{0}: {1}", USi18n.instance.GetValue("error.buy.theme"), "Could not parse response"));
            }
        }, DefaultErrorHandler);
    }

    
    /// <summary>
    /// Posts the raw input text as the body; the local nickname is updated whenever the backend
    /// answers, whatever the answer says.
    /// </summary>
    public void UpdateUserNickname() {
        var nickname = uiNicknameInput.text;
        string url = string.Format("{0}{1}users/{2}/nickname", server, prefix, GetValue("userId"));
        Debug.Log("Update user nickname: " + url);
        net.Send(UnityWebRequest.Post(url, nickname), delegate (DownloadHandler dh) {
            Debug.Log("Set nickname response from backend " + dh.text);
            SetValue("nickname", nickname);
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// The nickname is URL-escaped in the query. Only a body of exactly "true" enables the change
    /// button; any other body disables it, and a transport failure leaves the controls as they
    /// were.
    /// </summary>
    public void CheckAvailableUserNickname() {
        var nickname = uiNicknameInput.text;
        string url = string.Format("{0}{1}users/{2}/nicknameAvailable?nickname={3}", server, prefix, GetValue("userId"), UnityWebRequest.EscapeURL(nickname));
        Debug.Log("Testing available nickname: " + url);
        net.Send(UnityWebRequest.Get(url), delegate (DownloadHandler dh) {
            Debug.Log("Got available nickname test from server " + dh.text);
            if (dh.text == "true") {
                uiChangeNickTickOn.SetActive(true);
                uiChangeNickTickOff.SetActive(false);
                uiChangeNickButton.interactable = true;
            } else {
                uiChangeNickTickOn.SetActive(false);
                uiChangeNickTickOff.SetActive(true);
                uiChangeNickButton.interactable = false;
            }
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// Only informs the backend; the local "lang" value is not changed here.
    /// </summary>
    public void UpdateUserLang(string lang) {
        string url = string.Format("{0}{1}users/{2}/lang", server, prefix, GetValue("userId"));
        Debug.Log("Update user lang: " + url);
        net.Send(UnityWebRequest.Post(url, lang), delegate (DownloadHandler dh) {
            Debug.Log("Set lang response from backend " + dh.text);
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// Called by the difficulty setter after the local value is stored; the local value stays even
    /// if this request fails.
    /// </summary>
    public void UpdateUserDifficulty(string difficulty) {
        string url = string.Format("{0}{1}users/{2}/difficulty", server, prefix, GetValue("userId"));
        Debug.Log("Update user difficulty: " + url);
        net.Send(UnityWebRequest.Post(url, difficulty), delegate (DownloadHandler dh) {
            Debug.Log("Set difficulty response from backend " + dh.text);
        }, DefaultErrorHandler);
    }

    public void UpdateUserFirebaseInfo(FirebaseDto dto) {
        string url = string.Format("{0}{1}users/{2}/firebase", server, prefix, GetValue("userId"));
        Debug.Log("Update user firebase info: " + url);
        net.Send(UnityWebRequest.Put(url, JsonUtility.ToJson(dto)), delegate (DownloadHandler dh) {
            Debug.Log("Set user firebase response from backend " + dh.text);
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// True once any value, even an empty one, is stored under "fbuserid", which is where
    /// SetValue("fbUserId", ...) writes. It checks PlayerPrefs only.
    /// </summary>
    public bool IsFBUser() {
        return PlayerPrefs.HasKey("fbuserid");
    }

    /// <summary>
    /// Players with a stored Facebook id go through the full login; others start the avatar and
    /// backend login only if the SDK already reports a session.
    /// </summary>
    void FBInit() {
        if (IsFBUser()) {
            FBLogin();
        } else {
            FBUpdateLoginStatus(FB.IsLoggedIn);
        }
    }

    public void FBLogin() {
        Debug.Log("USData Doing FBLogin");
        StartCoroutine(FBLoginCR());
    }

    /// <summary>
    /// Waits for server info because the SDK is initialised with its app id. If already logged in,
    /// FBUpdateLoginStatus starts the backend login. If the SDK is not initialised, FB.Init runs
    /// and FBInitCallback continues. If it is initialised but logged out, the permission login
    /// starts directly.
    /// </summary>
    public IEnumerator FBLoginCR() {
        while (serverInfo == null) {
            yield return null;
        }
        uiLoader.SetActive(true);

        FBUpdateLoginStatus(FB.IsLoggedIn);
        if (FB.IsLoggedIn) {
            Debug.Log("FBLogin is logged in!");
        } else if (!FB.IsInitialized) {
            // Initialize the Facebook SDK
            InitDelegate initDelegate = FBInitCallback;
            HideUnityDelegate hideUnity = FBOnHideUnity;

            FB.Init(
                serverInfo.fbAppId, 
                true, 
                true, 
                true, 
                false, 
                true, 
                null, 
                "en_US", 
                hideUnity, 
                initDelegate);
        } else {
            FB.ActivateApp();
            FBGetPerms();
        }
    }

    void FBInitCallback() {
        if (FB.IsInitialized) {
            // Signal an app activation App Event
            FB.ActivateApp();
            // Continue with Facebook SDK
            FBGetPerms();
        } else {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// The result of this read-permission login arrives in FBAuthCallback.
    /// </summary>
    void FBGetPerms() {
        List<string> perms = new List<string>(){"public_profile", "email", "user_friends"};
        FB.LogInWithReadPermissions(perms, FBAuthCallback);
    }

    /// <summary>
    /// Freezes game time while a Facebook dialog covers the game and restores normal speed when it
    /// returns.
    /// </summary>
    void FBOnHideUnity(bool isGameShown) {
        if (!isGameShown) {
            Time.timeScale = 0;
        } else {
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Asks the hosting web page to run its recuperaFocus function. On success, the token goes to
    /// Firebase and FBUpdateLoginStatus starts the backend login, which sets loggedIn later.
    /// Otherwise loggedIn is set at once, which releases WaitForLoginCR.
    /// </summary>
    void FBAuthCallback(ILoginResult result) {
        Application.ExternalCall( "recuperaFocus" );
        if (FB.IsLoggedIn) {
            accessToken = AccessToken.CurrentAccessToken;
            SLFirebase.instance.FBLogin(accessToken.TokenString);

            // Print current access token's User ID
            Debug.Log("Get Short Lived Access token: " + accessToken.UserId + ", " + accessToken.ExpirationTime + ", " + accessToken.Permissions);
        } else {
            loggedIn = true;
            Debug.Log("User cancelled login");
        }
        FBUpdateLoginStatus(FB.IsLoggedIn);
    }

    void FBUpdateLoginStatus(bool isLoggedIn) {
        if (isLoggedIn) {
            StartCoroutine(FBGetAvatar());
            FBLoginBackend();
        }
    }

    /// <summary>
    /// Requests a 120x120 Graph API picture for the stored Facebook id and announces the sprite
    /// through AvatarLoaded. It runs alongside FBLoginBackend, so it uses whichever id was stored
    /// when it started.
    /// </summary>
    IEnumerator FBGetAvatar() {
        string url = "https://graph.facebook.com/" + GetValue("fbUserId") + "/picture?width=120&height=120";
        Debug.Log("Getting fb avatar: " + url);
        WWW www = new WWW(url);
        yield return www;
        avatar = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
        USEventManager.TriggerEvent("AvatarLoaded", avatar);
    }

    /// <summary>
    /// Same Graph picture request for any Facebook id, handing the resulting sprite to the
    /// callback.
    /// </summary>
    public void LoadFBProfilePic(string fbUserId, UnityAction<Sprite> callback) {
        StartCoroutine(LoadFBProfilePicCR(fbUserId, callback));
    }

    IEnumerator LoadFBProfilePicCR(string fbUserId, UnityAction<Sprite> callback) {
        string url = "https://graph.facebook.com/" + fbUserId + "/picture?width=120&height=120";
        Debug.Log("Getting fb avatar: " + url);
        WWW www = new WWW(url);
        yield return www;
        callback(Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f)));
    }

    /// <summary>
    /// Sends the current Facebook token and the local userId to the backend. If the backend returns
    /// a different user id, InitData reruns to load that user's data. loggedIn is set only on a
    /// parsed response.
    /// </summary>
    void FBLoginBackend() {
        var url = server + prefix + "login/fb?fbToken=" + AccessToken.CurrentAccessToken.TokenString + "&userId=" + GetValue("userId");
        net.Send(UnityWebRequest.Get(url), delegate (DownloadHandler dh) {
            var login = JsonUtility.FromJson<LoginDto>(dh.text);
            if (login != null) {
                var oldUserId = GetValue("userId");
                var currentUserId = login.userId.ToString();
                SetValue("userId", login.userId.ToString());
                SetValue("fbUserId", login.fbUserId);
                SetValue("firstName", login.firstName);
                SetValue("lastName", login.lastName);
                Debug.Log("FBHandleLoginResult Facebook Id: " + login.fbUserId + ", FirstName: " + login.firstName + ", LastName:" + login.lastName);
                if (currentUserId != oldUserId) {
                    Debug.Log("Found old user using facebook");
                    InitData();
                }
                loggedIn = true;
            }
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// Shares a backend link named by platform; a successful, non-cancelled share bumps the
    /// "shareGame" counter.
    /// </summary>
    public void FBShareGame() {
        var shareLink = server + prefix + "fbproducts/shareGame/" + Application.platform;
        FacebookDelegate<IShareResult> shareCallback = delegate (IShareResult result) {
            if (result.Error == null && !result.Cancelled) {
                IncrCounter("shareGame");
            }
        };

        FB.ShareLink(new System.Uri(shareLink), string.Empty, string.Empty, null, shareCallback);
    }

    /// <summary>
    /// Shares the app page with a localized caption and description and an image from
    /// server/static; the result is only logged.
    /// </summary>
    public void FBShareStats() {
        string caption = USi18n.instance.GetValue("facebook.share.stats.title");
        string desc = USi18n.instance.GetValue("facebook.share.stats.description");
        Debug.Log("Sharing link " + caption + " description " + desc);
        FB.ShareLink(
            new System.Uri("https://apps.facebook.com/solitairelounge/"),
            caption,
            desc,
            new System.Uri(server + "/static/FBShareScoreBack.png"),
            delegate (IShareResult result) {
                Debug.Log(result);
            });
    }

    /// <summary>
    /// Android only. A successful, non-cancelled invite bumps the "appInvite" counter and completes
    /// the invite call to action on the backend. The preview image follows the stored language:
    /// lang "en" gives staticContent + "sharing/en/ShareGame.png".
    /// </summary>
    public void FBInvite(bool completeCallToAction = false) {
        if (Application.platform == RuntimePlatform.Android) {
            var url = server + prefix + "fbproducts/applinks";
            Debug.Log("FBInvite with app links url " + url);
            FB.Mobile.AppInvite(new System.Uri("https://fb.me/YOUR_APP_LINK_ID"), new System.Uri(staticContent + "sharing/" + GetValue("lang") + "/ShareGame.png"), delegate (IAppInviteResult result) {
                if (result.Error == null && !result.Cancelled) {
                    IncrCounter("appInvite");
                    CompleteCallToAction(USConstants.CALL_TO_ACTION_INVITE_FB_FRIENDS); 
                }
            });            
        }
    }

    /// <summary>
    /// First step of a coin purchase: the backend issues a request id for the quantity, which
    /// FBStartPurchase passes to FB.Canvas.Pay. OnFBPurchase then hands Facebook's result to
    /// VerifyPayment, and coins are credited only from the backend's validation answer.
    /// </summary>
    public void FBPurchase(int quantity) {
        var url = server + prefix + "fbproducts/startpurchase?userId=" + GetValue("userId") + "&quantity=" + quantity;
        net.Send(UnityWebRequest.Get(url), delegate (DownloadHandler dh) {
            var res = JsonUtility.FromJson<FBPurchaseDto>(dh.text);
            if (res != null) {
                USEventManager.TriggerEvent("info", USi18n.instance.GetValue("info.buy.theme.gotref"));
                Debug.Log("Got purchase ref from backend " + res.requestId);
                FBStartPurchase(res, quantity);
            } else {
                Debug.LogError("Failed to get purchase ref from backend");
            }
        }, DefaultErrorHandler);
    }

    /// <summary>
    /// The product URL is built on the secure canvas base URL from server info, and the request id
    /// links Facebook's payment to the backend's pending purchase.
    /// </summary>
    void FBStartPurchase(FBPurchaseDto dto, int quantity) {
        USEventManager.TriggerEvent("info", USi18n.instance.GetValue("info.buy.theme.fbstarted"));
        Debug.Log("Starting facebook purchase");
        FacebookDelegate<IPayResult> callback = OnFBPurchase;
        FB.Canvas.Pay(
            serverInfo.fbSecureCanvasBaseUrl + prefix + "fbproducts/coins",
            "purchaseitem",
            quantity,
            null,
            null,
            dto.requestId, 
            null,
            null,
            callback);
    }

    /// <summary>
    /// Errors go to the "info" event as the raw result, and cancellations are only logged. Only a
    /// result dictionary with status "completed" reaches VerifyPayment; the direct casts throw if a
    /// field is missing or has another type.
    /// </summary>
    public void OnFBPurchase(IPayResult result) {
        Application.ExternalCall("recuperaFocus");
        if (result.Error != null) {
            Debug.Log("Error processing payment:" + result);
            USEventManager.TriggerEvent("info", result.RawResult);
        } else {
            Debug.Log("Got successful purchase response from Facebook, still need to validate against backend: " + result);
            if (result.Cancelled) {
                Debug.Log("Cancelled");
            } else {
                var dictionary = result.ResultDictionary;
                if (dictionary != null) {
                    FBPurchaseUpdateDto dto = new FBPurchaseUpdateDto();
                    // payment_id is cast to long while the other fields are cast to string.
                    dto.paymentId = (long)dictionary["payment_id"];
                    dto.amount = (string)dictionary["amount"];
                    dto.currency = (string)dictionary["currency"];
                    dto.quantity = (string)dictionary["quantity"];
                    dto.requestId = (string)dictionary["request_id"];
                    dto.status = (string)dictionary["status"];
                    dto.signedRequest = (string)dictionary["signed_request"];
                    if (dto.status == "completed") {
                        VerifyPayment(dto);
                    }
                } else {
                    Debug.LogError("Expected response field in facebook purchase");
                }
            }
        }
    }

    /// <summary>
    /// The backend checks the signed request, and only its "completed" status closes the buy window
    /// and shows the thank-you panel. Buying 500 shows "500", and coins is set to newPlayerBalance
    /// from the server rather than the old balance plus 500.
    /// </summary>
    void VerifyPayment(FBPurchaseUpdateDto updateDto) {
        var url = server + prefix + "fbproducts/validatepurchase?userId=" + GetValue("userId");
        net.Send(UnityWebRequest.Put(url, JsonUtility.ToJson(updateDto)), delegate (DownloadHandler dh) {
            Debug.Log("Validation response from backend " + dh.text);
            var validationResult = JsonUtility.FromJson<FBPurchaseVerifyDto>(dh.text);
            if (validationResult != null) {
                Debug.Log("Got validation response from backend " + validationResult);
                if (validationResult.status == "completed") {
                    int quantity = validationResult.quantity;
                    uiBuyWindow.SetActive(false);
                    uiPurchaseThankYou.SetActive(true);
                    uiPurchaseThankYouCoins.text = quantity.ToString();
                    SetValue("coins", validationResult.newPlayerBalance.ToString());
                    Debug.Log("Purchase validation succesful, thank you for your purchasing " + quantity + " coins");
                } else {
                    Debug.LogError("Purchase validation failed");
                }
            } else {
                Debug.LogError("Failed to validate purchase in backend");
            }
        }, DefaultErrorHandler);
    }
}
