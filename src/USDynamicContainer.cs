/*
 * Holds one pile of cards and lays it out, with the GameObject tag (Stack, Waste, Foundation or
 * Tableau) choosing its role. Cards enter through DealCard or PushCard, which record each card's
 * owner and list index. UpdateCards then chains each card's transform under the one before it,
 * offsets it locally, moves the drop zone to the top card and can turn that card up. RemoveCard
 * cuts the list at a card's index, so the card and all cards above it leave together. Accepts
 * checks tableau and foundation move rules against the current top card.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class USDynamicContainer : MonoBehaviour
{
		/// <summary>
		/// Ordered bottom to top; each card's dcIndex is its position here at the time it was
		/// dealt.
		/// </summary>
		List<USAnimatableCard> cards = new List<USAnimatableCard> ();

		private GameObject cardHolder;
		private GameObject placeHolder;
		private USDropZone dropZone;

		public ParticleSystem particlesStars, particlesFaces;
		public Material hearts, spades, diamonds, clubs;
		public Material emptyStack; 
		public Material aceContainer;

		Dictionary<USFace, Material> materialLookup = new Dictionary<USFace, Material> ();

		void Awake ()
		{
				USEventManager.StartListening ("ScreenOrientationChanged", OnScreenOrientationChanged);

				cardHolder = transform.Find ("Card Holder").gameObject;
				placeHolder = transform.Find ("Place Holder").gameObject;
				dropZone = transform.Find("Drop Zone").gameObject.GetComponent<USDropZone>();
		}

		private void OnScreenOrientationChanged ()
		{
				UpdateCards (false);
		}

		/// <summary>
		/// USLayout.CreateContainer sets the tag only after Instantiate returns, so tag-based setup
		/// has to wait for Start; in Awake the prefab's tag would still be in place.
		/// </summary>
		void Start ()
		{

				if (tag != "Foundation") {
						particlesFaces.gameObject.SetActive (false);
						particlesStars.gameObject.SetActive (false);

				}

				if (tag == "Waste") {
						transform.Find ("Place Holder").gameObject.SetActive (false);

				}

				if (tag == "Stack") {
						placeHolder.GetComponent<Renderer> ().material = emptyStack;
				}

				if (tag == "Foundation") {
						placeHolder.GetComponent<Renderer> ().material = aceContainer;
				}



				materialLookup.Add (USFace.Heart, hearts);
				materialLookup.Add (USFace.Spade, spades);
				materialLookup.Add (USFace.Diamond, diamonds);
				materialLookup.Add (USFace.Club, clubs);
	
		}

		private float tableauOffset (bool faceDown)
		{
				if (USData.instance.ForceLandscape ||
			Screen.orientation == ScreenOrientation.Landscape ||
			Screen.orientation == ScreenOrientation.LandscapeRight) {
						return TableauOffsetLandscape (faceDown);
				}


				return faceDown ? 0.21f : 0.1f;
		}

		private float TableauOffsetLandscape (bool faceDown)
		{
				return faceDown ? 0.21f : 0.05f;
		}

		public void UpdateCards (bool flip)
		{
				if (HasCards ()) {
						USAnimatableCard[] cardsArr = cards.ToArray ();

						float OFFSET = 0;
						Vector3 UP = new Vector3 (90, 0, 0);
						Vector3 newPos = UP;

						for (int i = 0; i < cards.Count; i++) {
								USAnimatableCard ac = cardsArr [i];

								if (i > 0) {
										// Each card is parented to the card below it, so the
										// positions set below are local offsets from that card,
										// and moving a card also carries the cards above it.
										ac.transform.parent = cardsArr [i - 1].transform;
								} else {
										ac.transform.parent = cardHolder.transform;
								}


								float xpos = 0;
					
								float deltaY = tag == "Tableau" ? -tableauOffset (false) : 0;
								if (i == 0) {
										deltaY = 0;
								}
					
					
								// Below a face-up card a tableau card also moves down by the
								// face-down offset: in portrait the step is 0.1 below a face-down
								// card and 0.31 below a face-up one, in landscape 0.05 and 0.26.
								if (i > 0) {
										if (tag == "Tableau" && !cardsArr [i - 1].card.faceDown) {
												deltaY = deltaY - tableauOffset (true);
										}
								} 

								// OFFSET is the running sum of the steps, giving the top card's
								// position relative to the holder; the waste shift below comes
								// after this line and is not counted.
								OFFSET = OFFSET + deltaY;

								if (tag == "Waste") {
										// Only the last two cards fan out, and never index 0: with
										// 5 cards, i = 3 and 4. Each shift is relative to its
										// parent card, so the second one adds to the first.
										if (i != 0 && i > cards.Count - 3) {
												if (USData.instance.ForceLandscape ||
												Screen.orientation == ScreenOrientation.Landscape ||
												Screen.orientation == ScreenOrientation.LandscapeRight) {
														deltaY = deltaY - 0.3f;
												} else {
														xpos = 0.4f;
												}
										}

										if (ac.card.faceDown) {
												ac.card.FlipUp ();
										}
								}

								// Negative z puts each card one card thickness in front of its
								// parent.
								Vector3 cardPos = new Vector3 (xpos, deltaY, -USConstants.CARD_THICKNESS);
								Vector3 containerPos = new Vector3 (0, OFFSET, 0);



								if (i == cards.Count - 1) {
										newPos = containerPos;
								}

								ac.LerpToPosition (cardPos);

								// Only the top card is turned up, never on the stack;
								// TableauTurnOver fires only when a face-down tableau card is
								// revealed this way.
								if (flip && i == cards.Count - 1 && tag != "Stack") {
										USCard c = ac.GetComponentInChildren<USCard> ();
										bool raiseTurnOver = c.faceDown && tag == "Tableau";
										c.FlipUp ();
										if (raiseTurnOver) {
												USEventManager.TriggerEvent ("TableauTurnOver");
										}
								}
						}

						// The drop zone goes to the top card's accumulated offset; an empty pile
						// resets it to the origin.
						dropZone.transform.localPosition = newPos;

				} else {
						dropZone.transform.localPosition = Vector3.zero;
				}
		}

		public void Show (bool show)
		{
				placeHolder.SetActive (show);
		}

		void Update ()
		{
				// We want to hide the placeholder if the stack is empty but we have cards in waste
				if (tag == "Stack") {
						placeHolder.SetActive (HasCards () || USLayout.instance.waste.HasCards ());
				}
				
		}

		public bool HasCards ()
		{
				return cards.Count > 0;
		}

		/// <summary>
		/// Appends without any layout or events. SetParent keeps the world position, and scale and
		/// rotation are reset to unit scale and 90 degrees about X.
		/// </summary>
		public void DealCard (USAnimatableCard card)
		{
				card.dc = this;
				card.dcIndex = cards.Count;
				cards.Add (card);

				card.transform.SetParent (cardHolder.transform, true);
				card.transform.localScale = new Vector3 (1, 1, 1);
				card.transform.eulerAngles = new Vector3 (90, 0, 0);
		}

		public void PushCard (USAnimatableCard card, bool undoable = true)
		{
				// card.dc still names the source container here, so the undo record and srcTag
				// must be read before DealCard overwrites it.
				if (undoable) {
						SLUndoManager.instance.Push (new SLUndo (card.dc, card));
				}

				string srcTag = card.dc.tag;
					
				DealCard (card);

				// Raises names such as TableauToFoundation; moves out of the stack or into the
				// waste raise nothing.
				if (srcTag != "Stack" && tag != "Waste") {
						USEventManager.TriggerEvent (srcTag + "To" + tag);
				}


				// Cards nested under the moved card by UpdateCards are dealt after it in chain
				// order, so a run keeps its order.
				Transform ach = card.transform.Find ("Animatable Card");
				while (ach != null) {
						DealCard (ach.gameObject.GetComponent<USAnimatableCard> ());
						ach = ach.transform.Find ("Animatable Card");
				}

				UpdateCards (true);


				if (tag == "Foundation") {


						Material m;
						materialLookup.TryGetValue (card.card.face, out m);
						particlesFaces.GetComponent<Renderer> ().material = m;

						StartCoroutine ("FoundationParticles");
						// Pitch rises with the foundation count: 0 cards gives 0.5, 13 gives 1.0
						// and 52 gives 2.5.
						GetComponent<AudioSource>().pitch = 0.5f + USManager.instance.numCardsOnFoundation / 26f;
						GetComponent<AudioSource> ().Play ();

						// Goes to the one-argument event table and passes this container's
						// transform.
						USEventManager.TriggerEvent("CardPushedToFoundation_transform", transform);
				}

		}

		/// <summary>
		/// Starts both particle systems 0.2 s after the push, each with a fresh random seed.
		/// </summary>
		IEnumerator FoundationParticles ()
		{
				yield return new WaitForSeconds (0.2f);
				particlesFaces.randomSeed = (uint)Random.Range (0, 9999999); 
				particlesFaces.Play ();
				particlesStars.randomSeed = (uint)Random.Range (0, 9999999);
				particlesStars.Play ();

		}

		/// <summary>
		/// Only the list is cleared; card transforms and the drop zone stay where they are.
		/// </summary>
		public void RemoveAllCards ()
		{
				cards = new List<USAnimatableCard> ();

		}

		/// <summary>
		/// Drops the card and every card above it: with 5 cards and dcIndex 2, RemoveRange(2, 3)
		/// leaves 2.
		/// </summary>
		public void RemoveCard (USAnimatableCard card)
		{
				cards.RemoveRange (card.dcIndex, cards.Count - card.dcIndex);
				UpdateCards (true);
		}

		public bool IsTopCardFaceUp ()
		{
				if (HasCards ()) {
						USAnimatableCard ac = PeekCard ();
						 
						return !ac.GetComponentInChildren<USCard> ().faceDown;
				} else {
						return false;
				}
		}

		/// <summary>
		/// An empty pile counts as face up here, unlike in IsTopCardFaceUp.
		/// </summary>
		public bool IsBottomCardFaceUp(){
			if (!HasCards()) {
				return true;
			}

			return !cards[0].GetComponentInChildren<USCard>().faceDown;
		}

		/// <summary>
		/// Needs at least one card; GetTopCard is the variant that returns null on an empty pile.
		/// </summary>
		public USAnimatableCard PeekCard ()
		{
				return cards[cards.Count - 1];
		}

		public USAnimatableCard GetTopCard ()
		{
				if (HasCards ()) {
						return PeekCard ();
				} else {
						return null;
				}
		}

		public bool Accepts (USAnimatableCard ac)
		{
				USAnimatableCard toppy = GetTopCard ();

				// Tableau: an empty pile takes only a King; otherwise the top card must be face
				// up, of a different color and one rank higher, so an 8 takes a 7 of the other
				// color. Foundation: an empty one takes an Ace with no child, otherwise a single
				// card of the same face one rank higher. Any other tag never accepts.
				switch (tag) {
				case "Tableau":
						if (!HasCards () && ac.card.value == USValue.King) {
								return true;
						}

						if (!IsTopCardFaceUp ()) {
								return false;
						}

						return (toppy.card.color != ac.card.color) && (toppy.card.value == ac.card.value + 1);
						
				case "Foundation":
						if (toppy == null && ac.card.value == USValue.Ace && !ac.HasChild ()) {
								return true;
						}

						if (toppy == null || ac.HasChild ()) {
								return false;
						}


						return (toppy.card.value == ac.card.value - 1 && toppy.card.face == ac.card.face);
				}

				return false;
		}

		public void PulseMatch ()
		{
				dropZone.StartPulse ();
		}

		public void PulseStop ()
		{
				dropZone.StopPulse ();
		}


}
