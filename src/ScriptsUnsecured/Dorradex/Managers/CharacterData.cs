/*
 * Serializable description of one character: its prefab, name and color, plus a title key,
 * description key and icon for each of two attacks and two skills.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterData
{
    public GameObject characterPrefab;
    public string characterName;
    public string mainAttackTitleKey, mainAttackDescriptionKey, secondaryAttackTitleKey, secondaryAttackDescriptionKey;
    public string activeSkillTitleKey, activeSkillDescriptionKey, secondarySkillTitleKey, secondarySkillDescriptionKey;
    public Sprite mainAttackIcon, secondaryAttackIcon, activeSkillIcon, secondarySkillIcon;
    public Color characterColor;
}
