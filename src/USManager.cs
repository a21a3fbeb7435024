/*
 * Runs one solitaire game: it builds every card once, shuffles the cards or loads a stored card
 * order, deals over several frames, and keeps score, moves and the timer from the move events that
 * other code triggers. Restart resets the game state and refills deck. Update sees that dealt is
 * false and starts the Deal coroutine, which drains deck into the tableau, stack and waste. Score
 * and the foundation count change only in the event handlers, and a count of 52 calls Win.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Security.Cryptography;

public class USManager : MonoBehaviour {
	public static USManager instance;
	public USAnimatableCard animatableCardPrefab;
	public GameObject uiLoader;
	/// <summary>
	/// Cards still to be dealt, in deal order; Restart refills it from allCards and DequeueDeck
	/// takes from its front.
	/// </summary>
	public List<USAnimatableCard> deck = new List<USAnimatableCard>();
	/// <summary>
	/// Holds one card for each face and value pair, made once in Initialize; its order is the order
	/// that Deal and ShuffleToString follow.
	/// </summary>
	public List<USAnimatableCard> allCards = new List<USAnimatableCard>();
	public static USAnimatableCard draggingCard;
	private int showAddInterval = 60; //seconds
	private int lastShownAddTime;
	private bool waitingForAd;

	/// <summary>
	/// A false dealt tells Update to start a deal; dealing stays true until Deal ends, and the
	/// stack and turn-over handlers ignore events while it is set.
	/// </summary>
	public bool dealt;
	public bool dealing = true;
	public int numDealCards = 1;
	public float dealtTime;

	public Text lblTimer;
	public Text lblScore;
	public Text lblMoves;

	public float playTime;
	public string playTimeFormatted;
	public int moves;
	private int _score;
	public int score {
		get{ return _score;}
		set {
			if (_score != value){
				_score = value;
			}
		}
	}

	public int numCardsOnFoundation;
	private bool won;
	public SLPanelWin wonPanel;

	public GameObject settingsPanel;
	public GameObject statsPanel;
	public GameObject uiThemeWindow;
	/// <summary>
	/// Counts restarts since the last win. It starts at -1 so the first Restart makes it 0, and Win
	/// sets it back to -1.
	/// </summary>
	private int loosingStreak = -1;
	public SLBuyThemeWindow uiBuyThemeWindow;
	public SLChallengeWindow uiChallengeWindow;
	public GameObject uiAdventureWindow;
	public GameObject uiAdventureWindowCloseButton;

	public SLRotator rotator;
	private bool initialized;
	public WinningShuffle winningShuffle;

	/// <summary>
	/// Keys are "face:value" with both enums as integers, the form ShuffleToString writes, so a
	/// stored shuffle string maps back to cards.
	/// </summary>
	public Dictionary<string, USAnimatableCard> faceValueLookup = new Dictionary<string, USAnimatableCard>();
	public Dictionary<USColor, Shader> shaders = new Dictionary<USColor, Shader>();
	private bool firstRestart = true;
	private void Awake(){
		uiAdventureWindow.SetActive(true);
		if (instance == null)
			instance = this;
		if (Application.platform == RuntimePlatform.WebGLPlayer){
			USEventManager.TriggerEvent("loadedOnWeb");
		}
		
	}

	/// <summary>
	/// Runs once. Restart is hooked to the three-card setting only after the cards exist, and the
	/// final Restart takes the normal path because initialized is already true.
	/// </summary>
	public void Initialize(){
		if (initialized) return;
		USLayout.instance.Init();
		wonPanel.gameObject.SetActive(false);
		settingsPanel.SetActive(false);
		statsPanel.SetActive(false);
		rotator.gameObject.SetActive(false);
		


		USEventManager.StartListening("WasteToTableau", OnWasteToTableau);
		USEventManager.StartListening("TableauToTableau", OnTableauToTableau); 
		USEventManager.StartListening("WasteToFoundation", OnWasteToFoundation);
		USEventManager.StartListening("TableauToFoundation", OnTableauToFoundation);
		USEventManager.StartListening("FoundationToTableau", OnFoundationToTableau);
		USEventManager.StartListening("TableauTurnOver", OnTableauTurnOver);
		USEventManager.StartListening("StackToWaste", OnStackToWaste);
		USEventManager.StartListening("RecycleWaste", OnRecycleWaste);
		USEventManager.StartListening("Undo", OnUndo);

		//create animatable card
		foreach (USFace face in Enum.GetValues(typeof(USFace))){
			// Face 1 with value 12, for example, gets the key "1:12".
			foreach (USValue value in Enum.GetValues(typeof(USValue))){
				USAnimatableCard ac = Instantiate(animatableCardPrefab);
				ac.name = "Animatable Card";
				USCard card = ac.GetComponentInChildren<USCard>();
				card.SetCardFace(face, value);
				allCards.Add(ac);
				faceValueLookup[(int)face +":"+(int)value] = ac;
			}
		}
		initialized = true;
		uiAdventureWindowCloseButton.SetActive(true);
		USEventManager.StartListening("ThreeCardSettingChanged", Restart);
		Restart();
	}

	/// <summary>
	/// Joins allCards in their current order as "face:value" pairs separated by commas, with no
	/// trailing comma, using the same keys as faceValueLookup.
	/// </summary>
	public string ShuffleToString(){
		string shuffle = string.Empty;
		bool mustComma = false;
		foreach(USAnimatableCard animatableCard in allCards){
			if (mustComma) shuffle += ",";
			shuffle += (int)animatableCard.card.face+ ":" + (int)animatableCard.card.value;
			mustComma = true;
		}
		return shuffle;
	}

	public void ShowSettings(bool active){
		settingsPanel.SetActive(active);
	}
	public void ShowStats(bool active){
		statsPanel.SetActive(active);
	}

	public void Restart(){
		if (initialized == false){
			Initialize();
			return;
		}
		SLUndoManager.instance.Reset();
		USData.instance.IncrCounter("restart");
		rotator.StopPushingToRotator();
		ShowAd();
		
		won = false;
		playTime = 0;
		playTimeFormatted = null;
		foreach(USDynamicContainer dc in USLayout.instance.allContainers) dc.Show(true);
		wonPanel.gameObject.SetActive(false);
		rotator.gameObject.SetActive(false);
		USEventManager.TriggerEvent("DealingStarted");

		numCardsOnFoundation = 0;

		// The streak grows by one per restart and is checked against a cap for each difficulty.
		// With "intermediate" (cap 2) the stored order is requested once the streak reaches 2, and
		// with "easy" (cap 0) on every restart after the first. An unknown difficulty leaves the
		// cap at 0.
		loosingStreak++;
		int looseToWinMax = 0;
		switch(USData.instance.difficulty){
		case "easy":
			looseToWinMax = 0;
			break;
		case "intermediate":
			looseToWinMax = 2;
			break;
		case "hard":
			looseToWinMax = 10;
			break;
		}

		// On this path deck, allCards and dealt are only set inside the callback, so Update starts
		// the new deal only after the callback has run.
		if (firstRestart == false && loosingStreak >= looseToWinMax){
			USData.instance.LoadExperienceManagedWinningShuffle(delegate(WinningShuffle winningShuffle) { 
				this.winningShuffle = winningShuffle; 
				if (winningShuffle == null){
					Shuffle(allCards);
					// Cards that a stopped deal left in the deck go, so each card is dealt once.
					deck.Clear();
					foreach(USAnimatableCard animatableCard in allCards){
						deck.Add(animatableCard);
					}
					score = 0;
					moves = 0;
					dealt = false;
					dealing = true;
					loosingStreak++; //2 so we can try again		
				}else{
					List<USAnimatableCard> sortedShuffle = new List<USAnimatableCard>();
					Debug.Log("Shuffling winning shuffle");
					// Each entry is looked up in faceValueLookup, and one that is not a key there
					// throws KeyNotFoundException.
					string[] cards = winningShuffle.shuffle.Split(',');
					//stream of pre generated cards		
					foreach(string card in cards){
						
						USAnimatableCard animatableCard = faceValueLookup[card];
						sortedShuffle.Add(animatableCard);
					}
				
					deck.Clear();
					foreach(USAnimatableCard animatableCard in sortedShuffle){
						deck.Add(animatableCard);
					}
					score = 0;
					moves = 0;
					dealt = false;
					dealing = true;
					allCards = sortedShuffle;}
			});
		}else{
			Shuffle(allCards);
			deck.Clear();
			foreach(USAnimatableCard animatableCard in allCards){
				deck.Add(animatableCard);
			}
			score = 0;
			moves = 0;
			dealt = false;
			dealing = true;
		}
		firstRestart = false;
	}

	public void DisableAllBoxColliders(){
		BoxCollider[] bcs = (BoxCollider[])FindObjectsOfType(typeof(BoxCollider));
		foreach(BoxCollider bc in bcs){
			bc.enabled = false;
		}
	}

	public void EnabledAllBoxColliders(){
		BoxCollider[] bcs = (BoxCollider[])FindObjectsOfType(typeof(BoxCollider));
		foreach(BoxCollider bc in bcs){
			bc.enabled = true;
		}
	}

	/// <summary>
	/// With timeScale 0, Time.time stops and WaitForSeconds waits don't finish, so the timer and a
	/// running deal pause too.
	/// </summary>
	public void Pause(){
		Time.timeScale = 0;
	}

	public void Resume(){
		Time.timeScale = 1;
	}

	void Update(){
		if (initialized == false) return;
		if (won) return;
		if (dealt == false){
			dealing = true;
			dealt = true;
			USEventManager.TriggerEvent("DealCards");
			// A deal still running from an earlier restart stops, so only the new one moves cards.
			StopCoroutine("Deal");
			StartCoroutine("Deal");
		}

		if (draggingCard != null){
			foreach(USDynamicContainer dc in USLayout.instance.allContainers){
				if (dc.Accepts(draggingCard)){
					dc.PulseMatch();
				}
			}
		}else{
			foreach(USDynamicContainer dc in USLayout.instance.allContainers){
				dc.PulseStop();
			}
		}
	}

	void OnGUI(){
		if (won) return;
		// The label shows 00:00 until dealing ends; 125.4 seconds of play shows as "02:05".
		playTime = Time.time - dealtTime;
		string min = Mathf.Floor(playTime/60).ToString("00");
		// Whole seconds, so 59.6 shows as "59".
		string sec = Mathf.Floor(playTime %60).ToString("00");
		if (dealing || dealt == false){
			min = "00";
			sec = "00";
		}
		lblTimer.text = min + ":" + sec;
		lblScore.text = "" + score;
		lblMoves.text = "" + moves;
		playTimeFormatted = min + ":" + sec;
	}

	/// <summary>
	/// Waste to tableau and a turned tableau card add 5, a foundation move adds 10, a foundation
	/// card taken back costs 15, a one-card recycle costs 100 and an undo costs 20. Losses stop at
	/// zero, so an undo at score 10 leaves 0.
	/// </summary>
	void OnWasteToTableau(){
		score += 5;
		moves ++;
		TestAllFaceUp();
	}
	void OnTableauToTableau(){
		moves ++;
	}
	void OnStackToWaste(){
		if (dealing) return;
		moves ++;
	}
	void OnWasteToFoundation(){
		score +=10;
		moves ++;
		numCardsOnFoundation ++;
		TestWin();
		TestAllFaceUp();
	}
	void OnTableauToFoundation(){
		score +=10;
		moves ++;
		numCardsOnFoundation ++;

		TestWin();
	}
	void OnTableauTurnOver(){
		if (dealing) return;
		score +=5;
		TestAllFaceUp();
	}
	void OnFoundationToTableau(){
		score -= 15;
		if (score < 0) score = 0;
		moves ++;
		numCardsOnFoundation--;
	}
	void OnRecycleWaste(){
		//extra 100 recycle points only for single card
		if (!USSettings.instance.threeCard){
			score -= 100;
			if (score < 0) score = 0;
		}
		moves ++;
	}

	void OnUndo(){
		score -= 20;
		if (score < 0) score = 0;
	}
	void TestWin(){
		if (numCardsOnFoundation == 52) {
			Win();
		} 
	}

	/// <summary>
	/// Score, moves and time are sent before the cards move to the rotator; won then stops Update
	/// and OnGUI.
	/// </summary>
	public void Win(){
		USData.instance.IncrCounter("win");
		loosingStreak = -1;
		USData.instance.SetValue("lastWonFinalScore", string.Empty,true);
		won = true;
		foreach(USDynamicContainer dc in USLayout.instance.allContainers) dc.Show(false);
		USData.instance.SendScore(score, moves, playTime, USTheme.instance.themeId);
		PushToRotator();

		wonPanel.gameObject.SetActive(true);
	}
		 
	/// <summary>
	/// Returns unless IsBottomCardFaceUp holds for every tableau column and both stack and waste
	/// are empty; only then is the rest of the game played to the foundations.
	/// </summary>
	void TestAllFaceUp(){
		//test all tableau top cards for face up
		foreach(USDynamicContainer dc in USLayout.instance.tableau){
			if (dc.IsBottomCardFaceUp() == false) return;
		}
		if (USLayout.instance.stack.HasCards()) return;
		if (USLayout.instance.waste.HasCards()) return;
		//we are all face up, now test for auto push
		AutoPushToFoundations();
	}

	void AutoPushToFoundations(){
		StartCoroutine(AutoPushToFoundationsCR());
	}
	/// <summary>
	/// Repeats until no tableau column has cards, a frame apart, so a card that is still being
	/// moved off a column's top card is pushed on a later pass.
	/// </summary>
	IEnumerator AutoPushToFoundationsCR(){
		Debug.Log("Auto pushing to foundations");
		bool hasCardsLeft = false;
		do{
			hasCardsLeft = false;
			foreach(USDynamicContainer container in USLayout.instance.tableau){
				if (container.HasCards()){
					USAnimatableCard card = container.PeekCard();
					if (card != null){
						
						foreach(USDynamicContainer foundation in USLayout.instance.foundations){
							if (foundation.Accepts(card)){
								//let the layout/container handle the animation
								USEventManager.TriggerEvent("CardPlace");
								container.RemoveCard(card);
								foundation.PushCard(card, true);

								card.card.DropFoundation();
								// The pause shrinks as the foundations fill: 0.4 s with none on
								// them, 0.2 s with 26.
								yield return new WaitForSeconds(0.4f * (1f - numCardsOnFoundation / 52f));
								// Leaves the foundation loop, so each column gives at most one
								// card per pass.
								break;
							}
						}
					}
					hasCardsLeft = true;
				}
			}
			yield return null;
		}while(hasCardsLeft == true);
	}

	/// <summary>
	/// Every card first goes under the stack, each one CARD_THICKNESS further back along z than the
	/// one before, with a move duration of 1 for the deal and 0.2 afterwards.
	/// </summary>
	IEnumerator Deal(){
		int z = 0;
		foreach(USAnimatableCard card in allCards){
			card.Reset();
			card.dc = null;
			card.card.FlipDown();
			card.duration = 1f;
			card.transform.SetParent(USLayout.instance.stack.transform, true);
			card.transform.localPosition = new Vector3(0,0, -z * USConstants.CARD_THICKNESS);
			z++;
		}

		int i = 0;
		foreach(USDynamicContainer container in USLayout.instance.tableau){
			container.RemoveAllCards();
			i++;
			for(int j = 0; j < i; j++){
				USAnimatableCard dc = DequeueDeck();
				Vector3 pos = container.transform.position;
				if (dc == null) Debug.LogError("WYFFF");
				dc.transform.position = pos;
				container.DealCard(dc);
				USEventManager.TriggerEvent("DealCard");
			}

			container.UpdateCards(false);
		}
		USLayout.instance.hearts.RemoveAllCards();
		USLayout.instance.spades.RemoveAllCards();
		USLayout.instance.diamonds.RemoveAllCards();
		USLayout.instance.clubs.RemoveAllCards();
		USLayout.instance.stack.RemoveAllCards();
		USLayout.instance.waste.RemoveAllCards();

		// All but the last one card, or three in three-card mode, go to the stack. With 24 left in
		// three-card mode, 21 go to the stack and 3 to the waste.
		while (deck.Count > (USSettings.instance.threeCard ? 3 : 1)){
			USAnimatableCard dc = DequeueDeck();
			USLayout.instance.stack.DealCard(dc);
		}
		USLayout.instance.stack.UpdateCards(false);
		yield return new WaitForSeconds(0.5f);

		USLayout.instance.waste.DealCard(DequeueDeck());
		USLayout.instance.waste.UpdateCards(true);
		if (USSettings.instance.threeCard){
			USLayout.instance.waste.DealCard(DequeueDeck());
			USLayout.instance.waste.UpdateCards(true);
			USLayout.instance.waste.DealCard(DequeueDeck());
			USLayout.instance.waste.UpdateCards(true);
			}
		USLayout.instance.waste.UpdateCards(true);
		foreach(USDynamicContainer container in USLayout.instance.tableau){
			container.UpdateCards(true);
			yield return new WaitForSeconds(0.15f);
		}

		USLayout.instance.waste.UpdateCards(true);
		foreach(USAnimatableCard card in allCards){
			card.duration = 0.2f;
		}

		dealing = false;
		dealtTime = Time.time;
		USEventManager.TriggerEvent("DealingCompleted");
	}

	public void RemoveAllCardsFromAllContainers(){
		foreach(USDynamicContainer dc in USLayout.instance.allContainers){
			dc.RemoveAllCards();
		}
	}

	/// <summary>
	/// Takes from the front, so cards are dealt in deck order; it returns null when deck is empty.
	/// </summary>
	USAnimatableCard DequeueDeck(){
		if (deck.Count == 0) return null;
		USAnimatableCard card = deck[0];
		deck.RemoveAt(0);
		return card;
	}

	public void PushToRotator(){
		rotator.gameObject.SetActive(true);
		RemoveAllCardsFromAllContainers();
		rotator.PushToRotator();
	}

	/// <summary>
	/// Fisher–Yates shuffle in place, using bytes from a cryptographic generator. A byte is redrawn
	/// unless it is below n * (255 / n), so that its remainder by n is uniform. With n = 52, 255/52
	/// is 4, bytes 208 to 255 are redrawn, and k = byte % 52.
	/// </summary>
	public void Shuffle(List<USAnimatableCard> list){
		RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
		int n = list.Count;
		while (n > 1) {
			byte[] box = new byte[1];
			do provider.GetBytes (box);
			while (!(box [0] < n * (Byte.MaxValue / n)));
			int k = (box[0] % n);
			n--;
			USAnimatableCard value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
		provider.Dispose();
	}

	public void LoadTheme(string scene){
		StartCoroutine(LoadThemeCR(scene));
	}

	/// <summary>
	/// Restart runs before the scene loads, and the loader stays visible until the yielded
	/// AsyncOperation reports that loading is done.
	/// </summary>
	private IEnumerator LoadThemeCR(string scene){
		Restart();
		USEventManager.TriggerEvent("LoadingLevel");
		uiLoader.SetActive(true);
		AsyncOperation op = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Single);
		yield return op;
		Debug.Log("Loading complete");
		uiThemeWindow.SetActive(false);
		uiLoader.SetActive(false);
		USEventManager.TriggerEvent("LevelLoaded");
		USEventManager.TriggerEvent("ThemeChanged");
	}

	public void LoadScene(string scene){
		SceneManager.LoadSceneAsync(scene, LoadSceneMode.Single);
	}

	/// <summary>
	/// Clears Unity's asset cache, then deletes the cache folder under persistentDataPath with its
	/// contents; any exception is only logged.
	/// </summary>
	public void ClearCache(){
		Debug.Log("Clearing Cache");
		Caching.CleanCache();
		string path = Application.persistentDataPath  + "/cache/";
		try{
			System.IO.DirectoryInfo file = new System.IO.DirectoryInfo(path);
			if (file.Exists){
				System.IO.Directory.Delete(path, true);
			}
			Debug.Log("Cleared cache");
		}catch(Exception ex){
			Debug.Log("Failed to clear cache " + ex.Message) ;
		}
	}

	public int getSecondsSinceEpoch() {
		TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
		return (int)t.TotalSeconds;
	}

	/// <summary>
	/// The first call only records the time. Later calls start ShowAdCR once more than
	/// showAddInterval seconds have passed, for example at a restart 61 s after the last stamp.
	/// </summary>
	public void ShowAd(){
		if (USData.instance.IsFBUser() && Convert.ToInt32(USData.instance.GetValue("userId")) < 5000){
			//old users, no ads
			return;
		}
		if (lastShownAddTime == 0)
		{
			//never shown, set now
			lastShownAddTime = getSecondsSinceEpoch();
		}else if (!waitingForAd && getSecondsSinceEpoch()  - lastShownAddTime > showAddInterval){
			// One ad waits at a time: restarts while it waits start no other.
			waitingForAd = true;
			StartCoroutine(ShowAdCR());
		}
	}

	/// <summary>
	/// Polls every half second until the ad service is initialized and ready, then shows the ad,
	/// counts it and restarts the interval from that moment.
	/// </summary>
	private IEnumerator ShowAdCR(){
		while(!UnityEngine.Advertisements.Advertisement.isInitialized || !UnityEngine.Advertisements.Advertisement.IsReady()){
			yield return new WaitForSeconds(0.5f);
		}
		UnityEngine.Advertisements.Advertisement.Show();
		USData.instance.IncrCounter("showAd");
		lastShownAddTime = getSecondsSinceEpoch();
		waitingForAd = false;
	}
}
