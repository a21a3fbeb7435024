/*
 * A multiplayer player is just a PlayGamesUserProfile. Its constructor is internal, so only its
 * own assembly can create one.
 */
namespace GooglePlayGames.BasicApi.Multiplayer {
    /// <summary>
    /// Class representing a player.
    /// </summary>
    public class Player : GooglePlayGames.BasicApi.PlayGamesUserProfile
    {
        internal Player(string displayName, string playerId, string avatarUrl) : base(displayName, playerId, avatarUrl)
        {

        }
    }
}
