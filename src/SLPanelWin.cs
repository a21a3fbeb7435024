using UnityEngine;

/// <summary>
/// The win panel; its texts are bound in the scene.
/// </summary>
public class SLPanelWin : MonoBehaviour {
}
