using UnityEngine;
using System.Collections;

/// <summary>
/// The win celebration: the cards go to the rotator one after another, in a ring, and turn with it.
/// </summary>
public class SLRotator : MonoBehaviour {
	public float radius = 2f;
	public float degreesPerSecond = 30f;
	public float interval = 0.05f;

	void Update(){
		transform.eulerAngles = transform.eulerAngles + new Vector3(0, degreesPerSecond * Time.deltaTime, 0);
	}

	public void PushToRotator(){
		StartCoroutine(PushToRotatorCR());
	}

	public void StopPushingToRotator(){
		StopAllCoroutines();
	}

	IEnumerator PushToRotatorCR(){
		int count = USManager.instance.allCards.Count;
		for (int i = 0; i < count; i++){
			USAnimatableCard card = USManager.instance.allCards[i];
			float angle = i * 2f * Mathf.PI / count;
			card.transform.SetParent(transform, true);
			card.LerpToPosition(new Vector3(Mathf.Cos(angle) * radius, 0, Mathf.Sin(angle) * radius));
			yield return new WaitForSeconds(interval);
		}
	}
}
