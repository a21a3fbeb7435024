/*
 * Applies the inspector speed value to this GameObject's Animator once, in Awake.
 */
using UnityEngine;

public class SLAnimationSpeed : MonoBehaviour {
	public float speed;
	private Animator anim = null;

	// Use this for initialization
	void Awake () {
		this.anim = this.GetComponent<Animator>();
		this.anim.speed = this.speed;
	}
}
