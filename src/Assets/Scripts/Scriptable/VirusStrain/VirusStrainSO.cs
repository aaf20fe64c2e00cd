/*
 * Asset data for a virus strain: its id, prefab, icon and a worlds-completed requirement.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewVirusStrain", menuName = "Deflector/VirusStrain", order = 2)]
public class VirusStrainSO : ScriptableObject
{
    public int id;
    public int worldsCompletedNeeded;
    public GameObject prefab;
    public Sprite icon;
}
