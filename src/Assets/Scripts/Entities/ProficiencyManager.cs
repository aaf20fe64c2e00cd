/*
 * Spawns the scene character's proficiency prefabs under the player root. Init reads the
 * character's proficiency level and loads every ProficiencySO from the "Late Game/Proficiency"
 * resources folder. It keeps the ids that belong to the scene character, in load order.
 * CreateProficiencies then instantiates the first proficiencyLvl of those ids, initialising each
 * one with its stats data.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class ProficiencyManager : MonoBehaviour
{
    private int proficiencyLvl;

    private ProficiencySO[] proficiencySOs;

    private List<int> availableProficiencyIds;

    public void Init()
    {
        proficiencyLvl = AppController.Instance.GetProgressionManager().GetProficiencyLvl(AppController.Instance.GetSceneCharacter());

        proficiencySOs = Resources.LoadAll<ProficiencySO>("Late Game/Proficiency");
        availableProficiencyIds = new List<int>();
        for (int i = 0; i < proficiencySOs.Length; i++)
        {
            if (proficiencySOs[i].character == AppController.Instance.GetSceneCharacter())
            {
                availableProficiencyIds.Add(proficiencySOs[i].id);
            }
        }

        CreateProficiencies();
    }

    private void CreateProficiencies()
    {
        // The level caps how many ids are used. For example, level 2 with ids [4, 7, 9] creates
        // only 4 and 7, and level 5 stops after the third id.
        for (int i = 0; i < proficiencyLvl; i++)
        {
            if (i >= availableProficiencyIds.Count)
            {
                return;
            }

            int neededId = availableProficiencyIds[i];

            // Every asset whose id matches is instantiated, so two assets sharing an id both
            // spawn.
            for (int j = 0; j < proficiencySOs.Length; j++)
            {
                if (proficiencySOs[j].id == neededId)
                {
                    ProficiencySO proficiency = proficiencySOs[j];

                    Instantiate(proficiency.prefab, RunManager.Instance.GetPlayerRoot()).GetComponent<Proficiency>().InitData(AppController.Instance.GetStatsManager().GetProficiencyData(proficiencySOs[j].id));
                    Debug.Log("Proficiency id " + proficiency.id);
                }
            }
        }
    }
}
