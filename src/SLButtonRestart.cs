/*
 * Empty component; its Start and Update methods do nothing.
 */
using UnityEngine;

public class SLButtonRestart : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
