/*
 * Serializable unlock data: challenge and upgrade lists plus two int lists; each UpgradeData pairs
 * a cost with values.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UnlocksLibrary
{
    public List<ChallengeData> challenges;
    public List<UpgradeData> upgrades;
    public List<int> researchLevels, researchRewards;

    [Serializable]
    public class UpgradeData
    {
        public int cost;
        public List<int> values;
    }
}
