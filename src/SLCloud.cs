/*
 * Moves the object along x every frame by a random step between 1/499 and 1/50 units, left or
 * right with equal odds.
 */
using UnityEngine;

public class SLCloud : MonoBehaviour {

	private float delta = 0.05f;

	void Start () {
		delta = 1.0f / Random.Range(50, 500);
		if (Random.Range(0f, 1f) > 0.5f) {
			delta *= -1.0f;
		}
	}

	void Update()
	{
		var pos = transform.position;
		pos.x += delta;
		transform.position = pos;
	}
}
