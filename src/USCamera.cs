/*
 * Turns this object toward the lookAt target every frame, after enabling orthographic transparency
 * sorting.
 */
using UnityEngine;

public class USCamera : MonoBehaviour {

    public GameObject lookAt;

	void Start () {
        Camera.main.transparencySortMode = TransparencySortMode.Orthographic;
	}
	
	public void Update () {
            transform.LookAt (lookAt.transform); 
	}
}
