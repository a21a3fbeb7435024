/*
 * Serializable list of winning shuffles, each with an id, move count and shuffle string.
 */
using System;

[Serializable]
public class WinningShuffleDto
{
    public WinningShuffle[] winningShuffles;
}

[Serializable]
public class WinningShuffle
{
    public long winningShuffleId;
    public int moves;
    public string shuffle;
}
