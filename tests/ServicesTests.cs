/*
 * Runs Facebook login, Firebase sign-in, sharing, invites, coin purchases and ads on test doubles
 * whose behaviour Play.Start resets before each run, such as the Facebook user id and whether a
 * login or payment completes. Results are checked through USData values, the log, and Play.Count,
 * which reads a server counter and adds one to it.
 */
using System.Reflection;
using Facebook.Unity;
using UnityEngine;

/// <summary>Facebook, Firebase, ads and coin purchase, on their stand-ins.</summary>
public class ServicesTests {
	/// <summary>
	/// The Facebook user id is set after Play.Start, because Start puts a random id in its place.
	/// </summary>
	static Game FacebookLogin(string data, string facebookUser) {
		Game game = Play.Start(data: data);
		FB.standInUserId = facebookUser;
		Assert.True(game.Until(() => Play.Logged("Got player initialdata")));
		game.Do("click facebook button");
		Assert.True(game.Until(() => Play.Logged("Set user firebase response") && !USData.instance.uiLoginWindow.activeSelf));
		return game;
	}

	[Fact]
	public void FacebookLoginLinksTheUserAndAnotherDeviceGetsTheLinkedUserBack() {
		string facebookUser = Guid.NewGuid().ToString("N");
		FacebookLogin(Play.NewData(), facebookUser);
		string linked = USData.instance.GetValue("userId");
		Assert.Equal(facebookUser, USData.instance.GetValue("fbUserId"));
		Assert.Equal("Facebook", USData.instance.GetValue("firstName"));
		Assert.True(Play.Logged("\"anonymous\":false"));

		Game game = FacebookLogin(Play.NewData(), facebookUser);
		Assert.True(game.Until(() => Play.Logged("Found old user using facebook") && Play.Logged("GetPlayerInitialDataCR: Is FB user")));
		Assert.Equal(linked, USData.instance.GetValue("userId"));
		Assert.Equal("Facebook User " + facebookUser, USData.instance.GetValue("userDisplayName"));
	}

	[Fact]
	public void ACancelledFacebookLoginGoesOnAsAGuest() {
		Game game = Play.Start();
		// This is set after Play.Start, because Start resets it to false.
		FB.standInCancelsLogin = true;
		Assert.True(game.Until(() => Play.Logged("Got player initialdata")));
		game.Do("click facebook button");
		game.Advance(0.1f);
		Assert.True(Play.Logged("User cancelled login"));
		Assert.False(USData.instance.uiLoginWindow.activeSelf);
		Assert.False(USData.instance.IsFBUser());
	}

	[Fact]
	public void AGuestLoginSignsInToFirebaseAnonymously() {
		Play.LoggedIn();
		Assert.True(Play.Logged("\"anonymous\":true"));
	}

	[Fact]
	public void SharingAndInvitingAreCountedAndTheInviteCompletesItsCallToAction() {
		Game game = Play.LoggedIn();
		int sent = Play.Log("Sent metric").Length;
		USData.instance.FBShareGame();
		USData.instance.FBShareStats();
		USData.instance.FBInvite(true);
		// The invite must complete its call to action, and two more metrics must be sent.
		Assert.True(game.Until(() => USData.instance.CompletedCallToAction("FB_ANDROID_APP_INVITE") && Play.Log("Sent metric").Length == sent + 2));
		Assert.True(Play.Logged("Sharing link My Solitaire stats"));
		// Play.Count adds one of its own, so each counter reads 2 only when the calls above raised
		// it by exactly one.
		Assert.Equal(2, Play.Count("shareGame"));
		Assert.Equal(2, Play.Count("appInvite"));
	}

	/// <summary>
	/// A payment result built by hand, used to replay a payment the server has already accepted.
	/// </summary>
	class Payment : IPayResult {
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
	}

	[Fact]
	public void CoinsAreAddedOnlyForAPaymentTheServerValidatesOnce() {
		Game game = Play.LoggedIn();
		USData.instance.FBPurchase(100);
		// Payments do not complete by default, so the first purchase is cancelled and the coins
		// stay at 100.
		Assert.True(game.Until(() => Play.Logged("Cancelled")));
		Assert.Equal("100", USData.instance.GetValue("coins"));

		FB.Canvas.completesPayments = true;
		USData.instance.FBPurchase(100);
		Assert.True(game.Until(() => USData.instance.uiPurchaseThankYou.activeSelf));
		Assert.Equal("100", USData.instance.uiPurchaseThankYouCoins.text);
		Assert.Equal("200", USData.instance.GetValue("coins"));

		// The request id of the accepted payment is read from the log and sent again, so the
		// server sees the same payment a second time and must refuse it.
		string requestId = Play.log.Last(l => l.StartsWith("Got purchase ref from backend ")).Split(' ').Last();
		Payment paid = new Payment { ResultDictionary = new Dictionary<string, object> {
			{ "payment_id", 7L }, { "amount", "100" }, { "currency", "USD" }, { "quantity", "100" }, { "request_id", requestId }, { "status", "completed" }, { "signed_request", "again" } } };
		USData.instance.OnFBPurchase(paid);
		Assert.True(game.Until(() => Play.Logged("Purchase validation failed")));
		Assert.Equal("200", USData.instance.GetValue("coins"));
	}

	[Fact]
	public void ARestartAMinuteAfterTheFirstShowsAnAdButNotToAnEarlyFacebookUser() {
		Game game = Play.Dealt();
		// The private time of the last ad is moved 61 seconds back, so the next restart is past
		// the minute and may show an ad.
		FieldInfo lastShown = typeof(USManager).GetField("lastShownAddTime", BindingFlags.Instance | BindingFlags.NonPublic);
		lastShown.SetValue(USManager.instance, USManager.instance.getSecondsSinceEpoch() - 61);
		int sent = Play.Log("Sent metric").Length;
		// While no ad is ready, the two restarts must not show one; once an ad is ready, exactly
		// one must be shown.
		UnityEngine.Advertisements.Advertisement.standInReady = false;
		game.Do("click restart button");
		game.Do("click restart button");
		game.Advance(1);
		UnityEngine.Advertisements.Advertisement.standInReady = true;
		Assert.True(game.Until(() => Play.Logged("Advertisement shown") && Play.Log("Sent metric").Length == sent + 3));
		game.Advance(1);
		Assert.Single(Play.Log("Advertisement shown"));
		Assert.Equal(2, Play.Count("showAd"));

		// A newly logged-in Facebook user must not see an ad on a restart, even with the last ad
		// time moved back again.
		game = FacebookLogin(Play.NewData(), Guid.NewGuid().ToString("N"));
		game.Do("click theme 1");
		lastShown.SetValue(USManager.instance, USManager.instance.getSecondsSinceEpoch() - 61);
		game.Do("click restart button");
		game.Advance(1);
		Assert.False(Play.Logged("Advertisement shown"));
	}
}
