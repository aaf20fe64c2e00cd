using System;
using System.Collections.Generic;
using Dorradex.Managers;

/// <summary>
/// Serializable handicap entry: id, prefab, tier, enabled and boss flags, and worlds it is limited
/// to.
/// </summary>
[Serializable]
public class HandicapData
{
    public int id;
    public RoomHandicap prefab;
    public HandicapTier tier;
    public bool enabled, bossCompatible;
    public List<World> exclusiveWorlds;
}
