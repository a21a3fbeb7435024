// Stand-in for Google Play Games' user profile (not rebuilt): holds what it was made with.
namespace GooglePlayGames.BasicApi {
	public class PlayGamesUserProfile {
		public string userName { get; private set; }
		public string id { get; private set; }
		public string AvatarURL { get; private set; }

		public PlayGamesUserProfile(string displayName, string playerId, string avatarUrl) {
			userName = displayName;
			id = playerId;
			AvatarURL = avatarUrl;
		}
	}
}
