/*
 * Asset holding every handicap definition, used to pick random handicaps for a world.
 * GetRandomHandicap filters by world, enabled flag, boss compatibility and tier, shuffles the
 * survivors, and takes up to amount of them.
 */
using Dorradex.Managers;
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "HandicapsLibrary", menuName = "Deflector/HandicapsLibrary")]
public class HandicapsLibrary : ScriptableObject
{
    public List<HandicapData> handicaps;

    public List<HandicapData> GetRandomHandicap(World world, HandicapTier tier, bool forBoss, int amount)
    {
        List<HandicapData> handicapsByTier = new List<HandicapData>();
        for (int i = 0; i < handicaps.Count; i++)
        {
            var valid = handicaps[i].exclusiveWorlds.Count == 0 || handicaps[i].exclusiveWorlds.Contains(world);
            if (!valid)
            {
                continue;
            }

            if (!handicaps[i].enabled)
            {
                continue;
            }

            // When forBoss is true, handicaps that are not boss compatible are dropped. When it is
            // false, none are dropped here.
            if (forBoss && forBoss != handicaps[i].bossCompatible)
            {
                continue;
            }

            // Requests for more than one handicap ignore tier entirely.
            if (amount > 1)
            {
                handicapsByTier.Add(handicaps[i]);
            }
            else if (handicaps[i].tier == tier)
            {
                handicapsByTier.Add(handicaps[i]);
            }
        }
        handicapsByTier.Shuffle();

        var handicapsToReturn = new List<HandicapData>();
        for (int i = 0; i < amount && handicapsByTier.Count > 0; i++)
        {
            // A pool smaller than amount is padded with the first shuffled entry. Example: pool
            // [a, b] and amount 3 gives [a, b, a]. An empty pool returns an empty list.
            if(handicapsByTier.Count <= i)
            {
                handicapsToReturn.Add(handicapsByTier[0]);
            }
            else
            {
                handicapsToReturn.Add(handicapsByTier[i]);
            }
        }

        return handicapsToReturn;
    }
    
}
