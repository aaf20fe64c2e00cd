/*
 * Serializable pair of shared survival data and a list of levels.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SurvivalLibrary
{
    public SurvivalData data;
    public List<SurvivalLevel> levels;
}
