/*
 * Stores challenge asset entries as a project asset and finds one by id with a linear scan. When
 * no id matches, it logs a warning and falls back to the first entry.
 */
using Localization;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ChallengeLibrary", menuName = "Deflector/ChallengeLibrary", order = 5)]

public class ChallengeLibrary : ScriptableObject
{
    public List<ChallengeAssets> challengeAssets;
    public ChallengeAssets ReturnChallengeBasedOnId(int id)
    {
        foreach (ChallengeAssets c in challengeAssets)
        {
            if (c.challengeId == id)
                return c;
        }

        //If no matching challenge assets were found, return default but displays a warning
        Debug.LogWarning("Challenge assets with id " + id.ToString() + " not found, returning first element");
        // An empty list makes this index throw instead of returning a fallback.
        return challengeAssets[0];
    }
}
