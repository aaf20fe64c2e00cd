/*
 * One room layout variant: its prefab plus its traps, ordered by difficulty tier.
 */
using UnityEngine;

[System.Serializable]
public class InstantiableAssets
{
    public GameObject assets;
    public GameObject[] traps;
}
