/*
 * Plain serializable shapes for score data: a list of scores, the reply to an added score, and
 * leaderboard rows. Both arrays start empty, not null.
 */
using System;

[Serializable]
public class ScoresDto
{
    public ScoreDto[] scores = new ScoreDto[0];
}

[Serializable]
public class AddScoreResponseDto
{
    public int xp;
    public int level;
    public int levelUpProgress;
    public int finalScore;
    public int numGamesCompleted;
    public bool levelUp;
}

[Serializable]
public class LeaderboardDto
{
    public LeaderboardEntryDto[] entries = new LeaderboardEntryDto[0];
}

[Serializable]
public class LeaderboardEntryDto
{
    public int rank;
    public string nickname;
    public int score;
}
