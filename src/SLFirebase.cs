using UnityEngine;
using System.Collections;
using System.Threading.Tasks;
using Firebase.Auth;

/// <summary>
/// Signs in to Firebase, anonymously or with the Facebook token, and reports the signed-in user to
/// the server. The sign-in finishes in the background and is picked up on a later frame.
/// </summary>
public class SLFirebase : MonoBehaviour {
	public static SLFirebase instance;

	void Awake(){
		if (instance == null)
			instance = this;
	}

	public void AnonLogin(){
		StartCoroutine(LoginCR(FirebaseAuth.DefaultInstance.SignInAnonymouslyAsync()));
	}

	public void FBLogin(string facebookToken){
		StartCoroutine(LoginCR(FirebaseAuth.DefaultInstance.SignInWithCredentialAsync(FacebookAuthProvider.GetCredential(facebookToken))));
	}

	IEnumerator LoginCR(Task<FirebaseUser> login){
		while (!login.IsCompleted)
			yield return null;
		if (login.IsFaulted || login.IsCanceled){
			Debug.LogError("Firebase login failed " + login.Exception);
			yield break;
		}
		FirebaseDto dto = new FirebaseDto();
		dto.firebaseUserId = login.Result.UserId;
		dto.anonymous = login.Result.IsAnonymous;
		Debug.Log("Firebase user " + dto.firebaseUserId);
		USData.instance.UpdateUserFirebaseInfo(dto);
	}
}
