/*
 * Asset holding altered-state data entries. GetData returns the first entry whose effect matches,
 * and a fresh default entry rather than null when none does.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AlteredStateLibrary", menuName = "Deflector/AlteredStateLibrary", order = 6)]
public class AlteredStateLibrary : ScriptableObject
{
    public List<AlteredStateData> alteredStateDataList;

    public AlteredStateData GetData(Effect alteredState)
    {
        foreach (AlteredStateData data in alteredStateDataList)
        {
            if (data.alteredState == alteredState)
            {
                return data;
            }
        }

        return new AlteredStateData();
    }

    public List<AlteredStateData> GetAlteredStateDatas()
    {
        return alteredStateDataList;
    }
}
