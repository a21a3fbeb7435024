/*
 * Clicking the stack's placeholder recycles the waste: each top waste card is turned face down and
 * pushed onto the stack, so the order is reversed.
 */
using UnityEngine;
using System.Collections;

public class USPlaceholder : MonoBehaviour {

	public USDynamicContainer dc;
	// Use this for initialization
	void Start () {
		dc = gameObject.GetComponentInParent<USDynamicContainer>();
	}
	
	void OnMouseDown(){
		if (dc.tag == "Stack"){ 
			USEventManager.TriggerEvent("RecycleWaste");
			USAnimatableCard highest = USLayout.instance.waste.GetTopCard();
			while(highest != null){
				highest.card.FlipDown();
				USLayout.instance.waste.RemoveCard(highest);
				USLayout.instance.stack.PushCard(highest, true);
				highest = USLayout.instance.waste.GetTopCard();
			}
		}
	}
				
}
