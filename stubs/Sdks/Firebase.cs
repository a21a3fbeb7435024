// Stand-in for Firebase Authentication (a sign-in service, not rebuilt): no Firebase service is
// reached. It hands back a user id: a new one for an anonymous sign-in, the same one for the same
// Facebook token.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Firebase.Auth {
	public class FirebaseUser {
		public string UserId { get; internal set; }
		public bool IsAnonymous { get; internal set; }
	}

	public class Credential {
		internal string token;
	}

	public static class FacebookAuthProvider {
		public static Credential GetCredential(string accessToken) { return new Credential { token = accessToken }; }
	}

	public class FirebaseAuth {
		public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

		public Task<FirebaseUser> SignInAnonymouslyAsync() {
			return Task.Run(() => new FirebaseUser { UserId = Guid.NewGuid().ToString("N"), IsAnonymous = true });
		}

		public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential) {
			return Task.Run(() => new FirebaseUser { UserId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(credential.token))).Substring(0, 28) });
		}
	}
}
