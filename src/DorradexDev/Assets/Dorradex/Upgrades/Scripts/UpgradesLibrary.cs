/*
 * An asset that holds enhancement items; the lookup scans the list in order and returns the first
 * item whose id matches.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "UpgradesLibrary", menuName = "Deflector/UpgradesLibrary", order = 6)]
public class UpgradesLibrary : ScriptableObject
{
    
    public List<EnhancementItem> enhancementItems;
    
    /// <summary>
    /// Returns the enhancement asset corresponding to the given id
    /// </summary>
    public EnhancementItem ReturnEnhancementBasedOnId(int id)
    {
        foreach (var enhancementItem in enhancementItems)
        {
            if (enhancementItem.id == id)
                return enhancementItem;
        }
        
        // When no id matches, a warning is logged and the first item is returned, so an empty list
        // makes the indexing below throw.
        Debug.LogWarning("Enhancement assets with id " + id + " not found, returning first element");
        return enhancementItems[0];
    }
}
