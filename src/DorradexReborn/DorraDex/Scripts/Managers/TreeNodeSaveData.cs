using System;

/// <summary>
/// Serializable saved tree node: id, reward, room, anomaly and hidden flags.
/// </summary>
[Serializable]
public class TreeNodeSaveData
{
    public int id;
    public RewardItemType reward;
    public RoomType room;
    public bool hasAnomaly, isHidden;
}
