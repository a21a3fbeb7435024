/*
 * Serializable score record holding score, moves, time, theme id, three-card mode, shuffle and
 * difficulty.
 */
using UnityEngine;
using System;

[Serializable]
public class ScoreDto
{
    public int finalScore;
    public int score;
    public int moves;
    public int time;
    public int themeId;
    public long createdDate;
    public bool threeCard;
    public string shuffle;
    public long winningShuffleId;
    public string difficulty;

    public ScoreDto()
    {
    }

    /// <summary>
    /// finalScore and createdDate are not set here and keep their default of 0 unless assigned
    /// later.
    /// </summary>
    public ScoreDto(int score, int moves, int time, int themeId, bool threeCard, string shuffle, long winningShuffleId, string difficulty)
    {
        this.score = score;
        this.moves = moves;
        this.time = time;
        this.themeId = themeId;
        this.threeCard = threeCard;
        this.shuffle = shuffle;
        this.winningShuffleId = winningShuffleId;
        this.difficulty = difficulty;
    }
}
