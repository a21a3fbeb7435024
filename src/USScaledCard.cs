/*
 * Keeps the object at 95% of the layout's card width and height, and rescales only in frames where
 * either size has changed.
 */
using UnityEngine;

public class USScaledCard : MonoBehaviour {

	Vector3 position;
	private float lastCardWidth = 0;
	private float lastCardHeight = 0;
	private float scale = 0.95f;

	void Update(){
		if(lastCardWidth != USLayout.instance.cardWidth || 
			lastCardHeight != USLayout.instance.cardHeight){
			lastCardWidth = USLayout.instance.cardWidth;
			lastCardHeight = USLayout.instance.cardHeight;
			transform.localScale = new Vector3(lastCardWidth * scale, lastCardHeight *scale, 1);
		}
	}
}
