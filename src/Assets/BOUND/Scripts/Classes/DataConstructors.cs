/*
 * Serializable containers for game balance data. DataLibrary groups lists of player, enemy, skill,
 * anomaly and elite-buff records, and each record pairs an id with fixed stat fields or a list of
 * float variables. CombinationData wraps a list of ints in its own class. The classes hold no
 * logic. Every list is created at construction, so a freshly built object has empty lists rather
 * than null ones.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DataLibrary
{
    public List<PlayerData> players = new List<PlayerData>();
    public List<EnemyData> enemies = new List<EnemyData>();
    /// <summary>
    /// Five lists use the same SkillData shape, so a record's category comes from which list holds
    /// it, not from any field in SkillData.
    /// </summary>
    public List<SkillData> neutralSkills = new List<SkillData>();
    public List<SkillData> specimenSkills = new List<SkillData>();
    public List<SkillData> essenceSkills = new List<SkillData>();
    public List<SkillData> virusStrains = new List<SkillData>();
    public List<SkillData> proficiencies = new List<SkillData>();
    public List<AnomalyData> challengeRooms = new List<AnomalyData>();
    public List<EliteBuffsData> eliteBuffs = new List<EliteBuffsData>();
}

[System.Serializable]
public class CombinationData
{
    public List<int> comb = new List<int>();
}

[System.Serializable]
public class PlayerData
{
    public string name;
    public int id;
    public int health;
    public float speed;
    public float weaponDamagePerc;

    public float activeCharge;

    public float deflectCd;
    public float deflectDuration;

    public float dashRegenTime;
    public float dashDistance;
    public float dashSpeed;

    public float attackRate;

    public float deflectDamagePerc;
    public float deflectBulletSpeed;

    /// <summary>
    /// Entries are plain floats known only by their index; nothing here fixes how many there are or
    /// what each one means.
    /// </summary>
    public List<float> variables = new List<float>();
}

[System.Serializable]
public class EnemyData
{
    public string name;
    public int id;
    public int health;
    public float speed;
    public float damage;
    public float contactDamage;

    public float attackRate;
    public float bulletSpeed;

    public float sightMaxDistance;
    public float sightMinDistance;
    public int sightAngle;
    public float sightDelay;

    public float stopDistance;

    public float rotationSpeed;

    public List<float> variables = new List<float>();
}

[System.Serializable]
public class SkillData
{
    public string name;
    public int id;
    public List<float> variables = new List<float>();
}

[System.Serializable]
public class AnomalyData
{
    public int id;
    public List<float> variables = new List<float>();
}

[System.Serializable]
public class EliteBuffsData
{
    public int id;
    public List<float> variables = new List<float>();
}
