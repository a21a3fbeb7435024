using UnityEngine;

/// <summary>
/// Holds no behaviour in this code.
/// </summary>
public class USLily : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
