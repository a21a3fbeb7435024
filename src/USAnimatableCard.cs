using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class USAnimatableCard : MonoBehaviour {

	// the dynamic container in which this card is currently in
	public USDynamicContainer dc;

	// the index of the card in the dynamic container
	public int dcIndex;

	// reference to the USCard script contained in the Card object
	public USCard card;

	// the current drop zone this card is over
	private USDropZone dropZone;

	// the time at which the mouse was first pressed
	private float mouseDownTime;

	// should this card lerp to a given position
	public bool lerpToPosition;

	// should this card lerp to a given transform
	public bool lerpToTransform;

	// the duration of the lerp
	public float duration = .2f;

	// the time at which the lerp was initiated
	private float lerpStartTime;

	// the position it's lerping from
	private Vector3 startPosLocal;

	// the position it's lerping to
	private Vector3 endPosLocal;

	// the transform it's lerping to
	private Transform lerpToTransformTarget;

	// can this card be dragged
	private bool allowDragging;

	void Awake() {
		// Needs a child named "Card". Without it, Find returns null and this line throws.
		card = transform.Find("Card").gameObject.GetComponent<USCard>();
	}

	/*
	 * This resets the card and is intended to 
	 * be called just before being returned to the pool
	 */
	public void Reset() {
		lerpToPosition = false;
		lerpToTransform = false;
		duration = .2f;
	}

	void Update() {
		// lerp to a local position
		if (lerpToPosition) {
			// Once the duration has passed, snap to the exact end and stop. For example, with
			// duration 0.2 and a start at 1.0, time 1.1 gives t = 0.5.
			if (Time.time - duration > lerpStartTime) {
				lerpToPosition = false;
				transform.localPosition = endPosLocal;
			} else {
				transform.localPosition = Vector3.Lerp(startPosLocal, endPosLocal, (Time.time - lerpStartTime) / duration);
			}
		}

		// lerp to a transform
		if (lerpToTransform) {
			if (Time.time - duration > lerpStartTime) {
				transform.position = lerpToTransformTarget.position;
			} else {
				transform.position = Vector3.Lerp(transform.position, lerpToTransformTarget.position, (Time.time - lerpStartTime) / duration);
			}
		}
	}

	/*
	 * Move a card to a foundation
	 * intended for "by button" functionality
	 */
	private void MoveToFoundation(USDynamicContainer foundation) {
		USEventManager.TriggerEvent("CardPlace");
		dc.RemoveCard(this);
		foundation.PushCard(this, true);
		card.DropFoundation();
	}

	void OnMouseDown() {

		// auto move to foundation if user only taps
		if (!card.faceDown && (USSettings.instance.singleTap || Time.time - mouseDownTime < 0.3f)) {
			bool moved = false;

			if (dc.tag != "Stack") {
				if (!(dc.tag == "Waste" && HasChild())) {
					foreach (var foundation in USLayout.instance.allContainers) {
						if (foundation.Accepts(this)) {
							MoveToFoundation(foundation);
							moved = true;
							break;
						}
					}
				}

				// shake the card if we can't move anywhere
				if (!moved && !card.faceDown) {
					card.Shake();
				}
			}
		}

		// Don't do anything if we're lerping
		if (lerpToPosition) {
			return;
		}

		// This card can be dragging
		allowDragging = true;

		// Store the time the mouse was pressed down
		mouseDownTime = Time.time;

		// reset the drop zone
		dropZone = null;

		// Handle card only being able to be dragged in certain conditions
		if (card.faceDown && dc.tag == "Stack") {
			// card is in the Stack pile

			// cards of an earlier draw still on their way to the waste hang under this card:
			// they go first, the one drawn first (the deepest) first
			USAnimatableCard[] drawing = GetComponentsInChildren<USAnimatableCard>();
			for (int i = drawing.Length - 1; i > 0; i--) {
				USLayout.instance.waste.PushCard(drawing[i], true);
			}

			// only allow "dragging" card microanimations by
			// removing cards and manually animating
			List<USAnimatableCard> cardsToPush = new List<USAnimatableCard>();
			cardsToPush.Add(this);

			// if three card mode, add the other two cards to the "push to waste" list
			if (USSettings.instance.threeCard) {
				// GetComponentsInParent includes this card at index 0, then its ancestors nearest
				// first, so cards[1] and cards[2] are the two cards this one is nested under.
				USAnimatableCard[] cards = GetComponentsInParent<USAnimatableCard>();
				if (cards != null && cards.Length > 1) {
					cardsToPush.Add(cards[1]);
					if (cards.Length > 2) {
						cardsToPush.Add(cards[2]);
					}
				}
			}

			// don't allow the user to drag, but immediately remove the cards from the stack
			foreach (var cardToPush in cardsToPush) {
				cardToPush.allowDragging = false;
				cardToPush.dc.RemoveCard(cardToPush);
			}

			// play sound
			USEventManager.TriggerEvent("StackToWaste");

			// Animate from stack to waste
			StartCoroutine(PushToWaste(cardsToPush));
		}
	}

	/*
	 * coroutine used to animate cards from stack to waste/ 
	 */
	private IEnumerator PushToWaste(List<USAnimatableCard> cardsToPush) {
		foreach (var cardToPush in cardsToPush) {
			// a later draw may have pushed it already
			if (cardToPush.dc == USLayout.instance.waste) continue;
			USLayout.instance.waste.PushCard(cardToPush, true);
			// Each card starts its move 0.2 seconds after the previous one, which matches the
			// default lerp duration.
			yield return new WaitForSeconds(.20f);
		}
	}

	/*
	 * Whether this card has a child card (for use with waste cards only)
	 */
	public bool HasChild() {
		// A covering card is nested under this one, so a waste card with a child is not the top
		// card.
		return transform.Find("Animatable Card") != null;
	}

	public void LerpToPosition(Vector3 localPos) {
		startPosLocal = transform.localPosition;
		endPosLocal = localPos;
		lerpToPosition = true;
		lerpStartTime = Time.time;
	}

	public void LerpToTransform(Transform targetTransform) {
		lerpToTransformTarget = targetTransform;
		lerpToTransform = true;
		lerpStartTime = Time.time;
	}

	void OnMouseUp() {

		// Don't do anything if we're lerping, or if the card
		// isn't eligible for being dragged.
		if (lerpToPosition || card.faceDown || dc.tag == "Waste" && HasChild()) {
			return;
		}

		// Clear the currently dragging card
		USManager.draggingCard = null;

		// Check if the card was dropped in a valid drop zone
		if (dropZone) {
			// Dropping back onto the card's own container changes nothing.
			if (dropZone.dc != dc && dropZone.dc.Accepts(this)) {
				// Move this card into the new dynamic container
				USEventManager.TriggerEvent("CardPlace");
				dc.RemoveCard(this);
				dropZone.dc.PushCard(this, true);

				// We should tell foundations when a card was placed on top
				if (dropZone.dc.tag == "Foundation") {
					card.DropFoundation();
				}
			}
		}
		// The card wasn't dropped on anything, return it to the dynamic container
		else {
			// Return to the target of the last position lerp.
			transform.localPosition = endPosLocal;
		}
	}

	void OnMouseDrag() {

		// Don't do anything if we're lerping, or if the card
		// isn't eligible for being dragged.
		if (!allowDragging || lerpToPosition || card.faceDown || dc.tag == "Waste" && HasChild()) {
			return;
		}

		// Wait short amount before dragging to ensure normal click
		// interaction isn't interrupted.
		if (Time.time - mouseDownTime < .1f) {
			return;
		}

		// Keep the card's own screen depth so the mouse is projected onto the plane the card is
		// in.
		Vector3 objScreenPoint = Camera.main.WorldToScreenPoint(transform.position);
		Vector3 mousePoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, objScreenPoint.z);
		Vector3 worldMousePosition = Camera.main.ScreenToWorldPoint(mousePoint);

		Vector3 currentDragVector = worldMousePosition;
		if (Time.time - duration > mouseDownTime) {
			currentDragVector += new Vector3(0, USLayout.instance.cardHeight/4, 0);
		} else {
			currentDragVector.y = Mathf.Lerp(currentDragVector.y, currentDragVector.y + USLayout.instance.cardHeight/4, (Time.time - mouseDownTime) / duration);
		}
        currentDragVector.y = 0.1f;

        transform.position = currentDragVector;

		// Set the currently dragging card
		USManager.draggingCard = this;
	}

	void OnTriggerEnter(Collider col) {
		// Only zones whose container accepts this card are remembered.
		if (col.tag == "DropZone" && col.GetComponent<USDropZone>().dc.Accepts(this)) {
			dropZone = col.GetComponent<USDropZone>();
		}
	}

	void OnTriggerExit(Collider col) {
		// Clear only if leaving the zone we remembered, so exiting an older overlapping zone keeps
		// the newer one.
		if (col.tag == "DropZone" && dropZone == col.GetComponent<USDropZone>()) {
			dropZone = null;
		}
	}

	public USAnimatableCard GetParent() {
		USAnimatableCard[] cards = GetComponentsInParent<USAnimatableCard>();
		if (cards != null && cards.Length > 1) {
			return cards[1];
		}
		return null;
	}
}
