/*
 * Serializable pair of progress count and completion count for a challenge.
 */
using System;

[Serializable]
public struct ProgressionChallenge
{
    public int currentProgress, completed;
}
