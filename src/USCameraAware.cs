/*
 * Records the world positions of the screen's bottom-left and top-right corners, five units short
 * of the far clip plane, for subclasses to use.
 */
using UnityEngine;

public class USCameraAware : MonoBehaviour {
    public Camera cam;
    protected Vector3 bottomLeft;
    protected Vector3 topRight;

	private void Awake () {
        cam = Camera.main;
        float z = cam.farClipPlane - 5.0f;
        bottomLeft = cam.ScreenToWorldPoint(new Vector3(0, 0, z));
        topRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, z));
    }
}
