/*
 * Finds game data records by numeric id in the data library held by the assigned parser, and hands
 * out that parser's libraries as they are. The record lookups scan their lists in order and return
 * the first entry whose id matches, or null when none does. Skill assets are loaded from Resources
 * in Awake, and GetSkillSO reads that array, so it relies on Awake having run.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatsManager : MonoBehaviour
{
    [SerializeField] private JSONParser parser;

    SkillSO[] skillSOs;

    private void Awake()
    {
        // Loaded once when the object wakes; GetSkillSO searches only these assets, not the
        // parser's neutralSkills list.
        skillSOs = Resources.LoadAll<SkillSO>("Skills/Neutral");
    }

    public EnemyData GetEnemyData(int id)
    {
        // The first match wins, so a later entry with a duplicate id is never returned; an empty
        // list or an unknown id gives null.
        for (int i = 0; i < parser.dataLibrary.enemies.Count; i++)
        {
            if (parser.dataLibrary.enemies[i].id == id) return parser.dataLibrary.enemies[i];
        }

        return null;
    }

    public PlayerData GetPlayerData(int id)
    {
        for (int i = 0; i < parser.dataLibrary.players.Count; i++)
        {
            if (parser.dataLibrary.players[i].id == id) return parser.dataLibrary.players[i];
        }

        return null;
    }

    public SkillData GetVirusStrainData(int id)
    {
        for (int i = 0; i < parser.dataLibrary.virusStrains.Count; i++)
        {
            if (parser.dataLibrary.virusStrains[i].id == id) return parser.dataLibrary.virusStrains[i];
        }

        return null;
    }

    public SkillData GetProficiencyData(int id)
    {
        for (int i = 0; i < parser.dataLibrary.proficiencies.Count; i++)
        {
            if (parser.dataLibrary.proficiencies[i].id == id) return parser.dataLibrary.proficiencies[i];
        }

        return null;
    }

    public SkillData GetSkillData(int id, SkillType skillType)
    {
        // The branches below replace this empty list with the library's own list; for any other
        // SkillType it stays empty, the loop does not run and null is returned.
        List<SkillData> skillDatas = new List<SkillData>();
        if (skillType == SkillType.Neutral)
        {
            skillDatas = parser.dataLibrary.neutralSkills;
        }
        else if (skillType == SkillType.Essence)
        {
            skillDatas = parser.dataLibrary.essenceSkills;
        }
        else if (skillType == SkillType.Specimen)
        {
            skillDatas = parser.dataLibrary.specimenSkills;
        }

        for (int i = 0; i < skillDatas.Count; i++)
        {
            if (skillDatas[i].id == id) return skillDatas[i];
        }

        return null;
    }

    public SkillSO GetSkillSO(int id)
    {
        for (int i = 0;i < skillSOs.Length; i++)
        {
            if (id == skillSOs[i].id) return skillSOs[i];
        }

        // On a miss it returns the first loaded asset instead of null, so callers cannot tell a
        // real match from a fallback except by checking the id.
        Debug.LogWarning("Skill SO with id " + id + " not found.Returning first found instead");
        return skillSOs[0];
    }

    public DataLibrary GetDataLibrary()
    {
        // Each library getter returns the parser's field directly, so callers share one instance
        // with the parser.
        return parser.dataLibrary;
    }

    public WavesLibrary GetWavesLibrary()
    {
        return parser.wavesLibrary;
    }

    public GeneralLibrary GetGeneralLibrary()
    {
        return parser.generalLibrary;
    }

    public UnlocksLibrary GetUnlocksLibrary()
    {
        return parser.unlocksLibrary;
    }

    public SurvivalLibrary GetSurvivalLibrary()
    {
        return parser.survivalLibrary;
    }
}
