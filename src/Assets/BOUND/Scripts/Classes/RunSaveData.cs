/*
 * Serializable snapshot of a run: completed worlds, current world and node, the node tree, upgrade
 * levels, strains, skills, revive flag, health, corruption level and cells.
 */
using System;
using System.Collections.Generic;
using Dorradex.Managers;

[Serializable]
public class RunSaveData
{
    public List<World> listWorldCompleted;
    public Scene currentWorld;
    public int worldsCompleted, nodesCompleted, runTime, currentNodeId;
    public List<TreeNodeSaveData> treeMap;
    public int virusStrainLvl, totalMaxHealthRed, attackLevel, deflectLevel, healthLevel;
    public List<int> virusStrains;
    public List<SkillSaveData> skills;
    public bool revive;
    public float currentHealth;
    public int corruptedActiveLvl, cells;
}
