/*
 * Asset data that links a proficiency id to its prefab, character and icon.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewProficiency", menuName = "Deflector/Proficiency", order = 2)]
public class ProficiencySO : ScriptableObject
{
    public int id;
    public GameObject prefab;
    public CharacterType character;
    public Sprite icon;
}
