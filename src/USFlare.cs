/*
 * Each physics step has a 1-in-1000 chance of restarting the FlareUp animation.
 */
using UnityEngine;

public class USFlare : MonoBehaviour {
	private Animator anim;

	void Awake () {
		anim = GetComponent<Animator>();
	}
	
	void FixedUpdate () {

		if (Random.Range(0, 1000) == 1) {
			anim.Play("FlareUp", -1, 0f);
		}
	}
}
