// Stand-in for the Facebook SDK for Unity (sign-in and billing are not rebuilt): no Facebook service
// is reached. Sign-in answers with the stand-in account; sharing and invites succeed; a payment
// answers unpaid unless a test's own call sets Canvas.completesPayments.
using System;
using System.Collections.Generic;

namespace Facebook.Unity {
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult {
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}
	/// <summary>
	/// Unlike the real SDK's login result, this one carries no AccessToken, so read
	/// AccessToken.CurrentAccessToken instead.
	/// </summary>
	public interface ILoginResult : IResult { }
	public interface IShareResult : IResult { }
	public interface IAppInviteResult : IResult { }
	public interface IPayResult : IResult { }

	class Result : ILoginResult, IShareResult, IAppInviteResult, IPayResult {
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public override string ToString() { return "Result cancelled=" + Cancelled + " " + RawResult; }
	}

	public class AccessToken {
		public static AccessToken CurrentAccessToken { get; private set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }

		internal static void SignIn(string userId, IEnumerable<string> permissions) {
			CurrentAccessToken = userId == null ? null : new AccessToken { UserId = userId, TokenString = "stand-in-token-" + userId, ExpirationTime = DateTime.UtcNow.AddHours(2), Permissions = permissions };
		}
	}

	public static class FB {
		/// <summary>The Facebook account that signs in, and whether the sign-in is cancelled.</summary>
		public static string standInUserId = "10001";
		public static bool standInCancelsLogin;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		/// <summary>A new start of the app: the SDK forgets its session.</summary>
		public static void standInRestart() {
			IsInitialized = false;
			AccessToken.SignIn(null, null);
		}

		public static void Init(string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests, string authResponse, string javascriptSDKLocale, HideUnityDelegate onHideUnity, InitDelegate onInitComplete) {
			IsInitialized = !string.IsNullOrEmpty(appId);
			onInitComplete();
		}

		/// <summary>
		/// Does nothing in this stub, while the real SDK reports an app activation to Facebook.
		/// </summary>
		public static void ActivateApp() { }

		/// <summary>
		/// Signs in at once with standInUserId and the given permissions, or signs out when
		/// standInCancelsLogin is set, then calls back with no error; the real SDK shows a login
		/// dialog first.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) {
			AccessToken.SignIn(standInCancelsLogin ? null : standInUserId, permissions);
			callback(new Result { Cancelled = standInCancelsLogin });
		}

		public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback) {
			callback(new Result { RawResult = "shared " + contentURL });
		}

		public static class Mobile {
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback) {
				callback(new Result { RawResult = "invited " + appLinkUrl });
			}
		}

		public static class Canvas {
			/// <summary>Billing answers unpaid; only a test's own call may make it complete payments.</summary>
			public static bool completesPayments;
			static long payments;

			public static void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax, string requestId, string pricepointId, string testCurrency, FacebookDelegate<IPayResult> callback) {
				if (!completesPayments) {
					callback(new Result { Cancelled = true, RawResult = "unpaid" });
					return;
				}
				callback(new Result {
					RawResult = "completed " + requestId,
					ResultDictionary = new Dictionary<string, object> {
						{ "payment_id", ++payments }, { "amount", quantity.ToString() }, { "currency", "USD" }, { "quantity", quantity.ToString() },
						{ "request_id", requestId }, { "status", "completed" }, { "signed_request", "stand-in" }
					}
				});
			}
		}
	}
}
