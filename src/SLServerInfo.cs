using UnityEngine;

/// <summary>
/// Where the game server and its static content are; the scene sets both URLs.
/// </summary>
public class SLServerInfo : MonoBehaviour {
	public static SLServerInfo instance;
	public string server;
	public string staticContent;

	void Awake(){
		if (instance == null)
			instance = this;
	}
}
