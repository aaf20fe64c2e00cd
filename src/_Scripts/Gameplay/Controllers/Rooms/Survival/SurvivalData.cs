/*
 * Serializable pair of score rates: points per second survived and per kill.
 */
using System;

[Serializable]
public class SurvivalData
{
    public int scorePerSecond, scorePerKill;
}
