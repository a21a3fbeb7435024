using UnityEngine;

/// <summary>
/// Has no behaviour of its own beyond what USCameraAware gives it.
/// </summary>
public class USTable : USCameraAware {

	// Use this for initialization
	void Start () {
	
	}
}
