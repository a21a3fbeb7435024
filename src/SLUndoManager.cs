using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps the moves of the current deal; Undo takes the last one back.
/// </summary>
public class SLUndoManager : MonoBehaviour {
	public static SLUndoManager instance;
	private Stack<SLUndo> undos = new Stack<SLUndo>();

	void Awake(){
		if (instance == null)
			instance = this;
	}

	public void Reset(){
		undos.Clear();
	}

	public void Push(SLUndo undo){
		undos.Push(undo);
	}

	/// <summary>
	/// Puts the card back on the container it came from, face down when that is the stack; the move
	/// back is not itself recorded.
	/// </summary>
	public void Undo(){
		if (undos.Count == 0) return;
		SLUndo undo = undos.Pop();
		// A card going back from a foundation to the waste raises no event to count it off.
		if (undo.card.dc.tag == "Foundation" && undo.from.tag == "Waste")
			USManager.instance.numCardsOnFoundation--;
		undo.card.dc.RemoveCard(undo.card);
		if (undo.from.tag == "Stack")
			undo.card.card.FlipDown();
		undo.from.PushCard(undo.card, false);
		USEventManager.TriggerEvent("Undo");
	}
}
