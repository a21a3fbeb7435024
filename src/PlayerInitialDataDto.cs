/*
 * Server answers about a player: the registration token, the player's starting data, completed
 * challenges, a call-to-action name and Firebase identity.
 */
using System;

[Serializable]
public class RegisterDto
{
    public int userId;
    public string jwtToken;
}

/// <summary>
/// error is empty on success; "NO_SUCH_USER" when the server does not know the user.
/// </summary>
[Serializable]
public class PlayerInitialDataDto
{
    public string error;
    public string errorMessage;
    public int bestScore;
    public int bestMoves;
    public int bestTime;
    public int level;
    public int xp;
    public int levelUpProgress;
    public int numGamesCompleted;
    public int coins;
    public string lang;
    public string difficulty;
    public string nickname;
    public string fbUserId;
    public string firstName;
    public string lastName;
    /// <summary>
    /// These arrays start empty instead of null, so a new object can be looped over without a null
    /// check.
    /// </summary>
    public int[] themeIds = new int[0];
    public int[] challengeIds = new int[0];
}

[Serializable]
public class PlayerCompletedChallengesDto
{
    public int[] challengeIds = new int[0];
}

[Serializable]
public class CallToActionDto
{
    public string action;

    /// <summary>
    /// The action name is passed in as-is; null and empty are not checked.
    /// </summary>
    public CallToActionDto(string action)
    {
        this.action = action;
    }
}

[Serializable]
public class FirebaseDto
{
    public string firebaseUserId;
    public bool anonymous;
}
