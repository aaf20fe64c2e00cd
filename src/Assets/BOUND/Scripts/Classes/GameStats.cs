/*
 * Serializable counters and total play time kept as game statistics.
 */
using System;

[Serializable]
public class GameStats
{
    public int runs, enemiesKilled, bossesKilled, mutationsAcquired, roomsCleared;
    public float timePlayed;
}
