/*
 * Keeps one kind of skill inventory (mutation, essence or specimen): it loads that kind's skill
 * assets, tracks the equipped skills and their UI slots, and builds randomized offers of new
 * skills or upgrades. InitializeInventory must run first, because it fills the asset array, the
 * pool of offerable ids and the slot list that every later method reads. Generators draw ids from
 * availableSkillIds, filter them by the asset's family, world or character, shuffle and pick.
 * ValidateChoices then marks each offer as an add, upgrade or replace. Equipping removes maxed
 * skills from the pool so they stop being offered.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorradex.Managers;

public class SkillInventory : MonoBehaviour
{
    /// <summary>
    /// A slot layout: the scene object that holds it and the ordered slots in it. Index 0 is the
    /// default layout and index 1 the alternate mutation layout.
    /// </summary>
    [System.Serializable]
    private struct InventroySkillGroup
    {
        public GameObject groupObject;
        public List<SkillSlot> skillSlots;
    }

    ProgressionManager progression;

    /// <summary>
    /// Every asset loaded from skillSOpath; lookups by id and the family, world and character
    /// filters all scan this array in its load order.
    /// </summary>
    private SkillSO[] skillSOs;
    /// <summary>
    /// Ids that may still be offered. Skills leave this pool when they reach tier 3 or are
    /// specimens.
    /// </summary>
    private List<int> availableSkillIds;
    public SkillType inventoryType;

    /// <summary>
    /// Equipped skills in equip order; EquipSkill lays slots out in this same order.
    /// </summary>
    private List<SkillObject> skillObjects;
    private List<SkillSlot> skillSlots;

    [SerializeField] private string skillSOpath;

    [SerializeField] private List<InventroySkillGroup> skillSlotGroups;
    #region Initializing inventory
    public void InitializeInventory(ProgressionManager progression)
    {
        this.progression = progression;

        skillObjects = new List<SkillObject>();

        skillSOs = Resources.LoadAll<SkillSO>(skillSOpath);

        // The inventory works on a Copy of the unlocked list, so later removals are made on that
        // Copy.
        availableSkillIds = progression.GetUnlockedSkills(inventoryType).Copy();

       // With DNA upgrade 37 unlocked, a mutation inventory switches to the second slot group and
       // hides the first. Every other case keeps group 0 as it is set up in the scene.
       if (progression.GetDnaUpgrades().IsUnlocked(37) && inventoryType == SkillType.Mutation)
        {
            skillSlots = skillSlotGroups[1].skillSlots;
            skillSlotGroups[0].groupObject.SetActive(false);
            skillSlotGroups[1].groupObject.SetActive(true);
        }
        else
        {
            skillSlots = skillSlotGroups[0].skillSlots;
        }

        foreach (SkillSlot slot in skillSlots)
        {
            slot.InitializeBlankSlot();
        }
    }
    #endregion
    #region Inventory Management
    public void EquipSkill(SkillObject skillObject)
    {
        // The whole slot row is redrawn from the list: slot i shows skillObjects[i], and slots
        // past the list's end are blanked. With 2 skills and 4 slots, slots 0–1 are filled and 2–3
        // blanked.
        skillObjects.Add(skillObject);

        for (int i = 0; i < skillSlots.Count; i++)
        {
            if (i < skillObjects.Count)
            {
                skillSlots[i].InitializeSkillSlot(skillObjects[i]);
            }
            else
            {
                skillSlots[i].InitializeBlankSlot();
            }
        }

        // A tier-3 skill can't be upgraded further, and a specimen is taken once, so both leave
        // the offer pool.
        if (skillObject.tier == 3 || skillObject.skillSO.type == SkillType.Specimen)
        {
            availableSkillIds.Remove(skillObject.skillSO.id);
        }

        // The slot is found by the id it now shows, so this runs after the redraw above.
        GetSkillSlotById(skillObject.skillSO.id).PlayPlaceAnimation();

    }

    public void RemoveSkill(SkillObject skillObject)
    {
        // Only the slot holding this id is blanked; the other slots keep their current positions.
        skillObjects.Remove(skillObject);
        GetSkillSlotById(skillObject.skillSO.id).InitializeBlankSlot();
    }

    public void UpgradeSkill(SkillObject skillObject)
    {
        // Copies the offered tier onto the equipped instance with the same id, then refreshes that
        // slot's tier display.
        GetSkillById(skillObject.skillSO.id).tier = skillObject.tier;
        GetSkillSlotById(skillObject.skillSO.id).UpdateTier();

        // Same pool rule as EquipSkill: reaching tier 3 removes the id from future offers.
        if (skillObject.tier == 3 || skillObject.skillSO.type == SkillType.Specimen)
        {
            availableSkillIds.Remove(skillObject.skillSO.id);
        }

        GetSkillSlotById(skillObject.skillSO.id).PlayUpgradeAnimation();
    }

    public void UpdateAlteredState(SkillObject skillObject,Effect alteredState)
    {
        // Stores the new effect on the equipped instance with this id, then refreshes that slot's
        // effect display.
        GetSkillById(skillObject.skillSO.id).alteredState = alteredState;
        GetSkillSlotById(skillObject.skillSO.id).UpdateAlteredState();
    }

    #endregion
    #region Choices Handling
    /// <summary>
    /// Only mutation inventories produce anything here; other types get an empty list. anyEnum is
    /// read as a MutationFamily, and the list holds zero or one choice.
    /// </summary>
    public List<SkillChoice> GenerateSingleSkill(int anyEnum,bool forceUpgrade = false)
    {
        List<SkillChoice> choices = new List<SkillChoice>();

        if(inventoryType == SkillType.Mutation)
        {
            List<int> remainingAvailableSkills = availableSkillIds.Copy();

            SkillChoice possibleChoice = GenerateMutation(remainingAvailableSkills, (MutationFamily)anyEnum);

            if (possibleChoice != null)
            {
                choices.Add(possibleChoice);
            }
        }

        return choices;
    }
    public List<SkillChoice> GenerateMultipleSkills(int anyEnum)
    {
        List<SkillChoice> choices = new List<SkillChoice>();

        const int MUTATION_BASE_SKILLS = 2;
        const int MUTATION_OPTION_SKILLS = 3;

        List<int> skillProbList;

        // DNA upgrade 21 supplies a percentage in its first value. Random.Range(0, 100) yields
        // 0–99, so a value of 30 turns the offer from 2 into 3 mutations 30% of the time.
        bool hasProb = progression.GetDnaUpgrades().IsEquipped(21, false, out skillProbList);

        int mutationSkillAmount = hasProb && Random.Range(0, 100) < skillProbList[0] ? MUTATION_OPTION_SKILLS : MUTATION_BASE_SKILLS;

        // anyEnum means a different enum for each inventory type. The mutation count only matters
        // in the Mutation branch; the essence and specimen branches build up to two choices each.
        switch (inventoryType)
        {
            case SkillType.Mutation:
                choices = GeneratePossibleSkillsMutations(anyEnum, mutationSkillAmount);
                break;
            case SkillType.Essence:
                choices = GeneratePossibleSkillsBoss(anyEnum);
                break;
            case SkillType.Specimen:
                choices = GeneratePossibleSkillsSpecimen(anyEnum);
                break;
        }

        return choices;
    }

    public List<SkillChoice> GenerateMultipleSkillUpgrades(int anyEnum)
    {
        List<SkillChoice> choices = new List<SkillChoice>();

        const int MUTATION_BASE_SKILLS = 2;
        const int MUTATION_OPTION_SKILLS = 3;

        List<int> skillProbList;

        bool hasProb = progression.GetDnaUpgrades().IsEquipped(21, false, out skillProbList);

        int mutationSkillAmount = hasProb && Random.Range(0, 100) < skillProbList[0] ? MUTATION_OPTION_SKILLS : MUTATION_BASE_SKILLS;

        // The same 2-or-3 roll as GenerateMultipleSkills, but every option must be an upgrade of
        // an equipped mutation.
        if(inventoryType == SkillType.Mutation)
        {
            choices = GeneratePossibleSkillsMutations(anyEnum, mutationSkillAmount, forceUpgrade: true);
        }

        return choices;
    }

    public List<SkillChoice> GenerateSkillById(int id,Effect effect = Effect.None)
    {
        List<SkillChoice> choices = new List<SkillChoice>();

        SkillChoice choice = new SkillChoice();
        // Builds one tier-1 choice for an explicit id with the given effect and no placement set;
        // GetSkillSO falls back to the first asset if the id is unknown.
        choice.skillObject = new SkillObject(GetSkillSO(id), AppController.Instance.GetStatsManager().GetSkillData(id,inventoryType), 1, effect);

        choices.Add(choice);

        return choices;
    }
    /// <summary>
    /// Must run on mutation offers after generation, because upgrade choices are built at tier 1
    /// and get their real tier here.
    /// </summary>
    public void ValidateChoices(List<SkillChoice> choices)
    {
        if (inventoryType == SkillType.Mutation)
        {
            ValidateAndUpateMutationChoices(choices);
        }
    }
    #endregion
    #region Mutation Generation
    /// <summary>
    /// Builds up to amount distinct mutation choices and returns early with fewer when the pool
    /// runs dry. Each pick is removed from a local copy of the pool, so one offer never repeats an
    /// id.
    /// </summary>
    private List<SkillChoice> GeneratePossibleSkillsMutations(int anyEnum, int amount, bool forceUpgrade = false)
    {
        List<SkillChoice> choices = new List<SkillChoice>();

        MutationFamily f = (MutationFamily)anyEnum;

        // MutationFamily.None means no family was asked for, so each option draws a family from
        // the shuffled Damage/Support/Deflect list.
        bool forceFamily = f == MutationFamily.None ? true : false;

        List<MutationFamily> possibleEvenFamilyList = GetRandomFamilyMutationList();

        //Chance to turn the choices into Special skills when no family is given
        if (ConvertToSpecialMutation() && forceFamily)
        {
            // A successful special roll makes every option in this offer a Special mutation.
            f = MutationFamily.Special;
            forceFamily = false;
        }

        List<int> remainingAvailableSkills = availableSkillIds.Copy();

        for (int i = 0; i < amount; i++)
        {
            possibleEvenFamilyList.Shuffle();
            // The family list is reshuffled on each pass, and families already picked are removed
            // below, so with no family given the options tend to span different families.
            MutationFamily familyOption = forceFamily ? possibleEvenFamilyList[0] : f;

            SkillChoice possibleChoice = new SkillChoice();

            // In forced-upgrade mode the offer stops at the first pass with no upgradable skill
            // left.
            if (forceUpgrade)
            {
                possibleChoice = GenerateMutationUpgrade(remainingAvailableSkills);

                if(possibleChoice == null)
                {
                    return choices;
                }
            }
            else if (skillObjects.Count >= skillSlots.Count && i == 0)
            {
                possibleChoice = GenerateMutationUpgrade(remainingAvailableSkills);

                if(possibleChoice == null)
                {
                    possibleChoice = GenerateMutation(remainingAvailableSkills, familyOption);
                }
            }
            else
            {
                possibleChoice = GenerateMutation(remainingAvailableSkills, familyOption);
            }

            if (possibleChoice == null)
            {
                return choices;
            }

            choices.Add(possibleChoice);
            remainingAvailableSkills.Remove(possibleChoice.skillObject.skillSO.id);
            // A Special or upgraded skill whose family is not in the list removes nothing.
            possibleEvenFamilyList.Remove(possibleChoice.skillObject.skillSO.mutationFamily);
        }

        return choices;
    }

    /// <summary>
    /// Picks a random id of the given family from the pool. Returns null when that family has no
    /// ids left, and that ends the caller's loop.
    /// </summary>
    private SkillChoice GenerateMutation(List<int> availableIds, MutationFamily family)
    {
        SkillChoice choice = new SkillChoice();

        List<int> possibleAvailableIds = availableIds.Copy();

        possibleAvailableIds = GetPossibleIdsBasedOnFamily(possibleAvailableIds, family);

        if (possibleAvailableIds.Count == 0)
        {
            return null;
        }

        choice.placementOption = SkillPlacementOption.Add;

        possibleAvailableIds.Shuffle();

        int id = possibleAvailableIds[0];
        int tier = 1;

        // The new tier follows how built-up the inventory is: an average of 1 or more gives tier
        // 2, and 2 or more gives tier 3. With 4 slots and tiers 2, 2, 1, the average is 5/4 =
        // 1.25, so tier 2.
        float avg = GetTierAverage();

        if (avg >= 1)
        {
            tier += 1;
        }
        if (avg >= 2)
        {
            tier += 1;
        }

        Effect alteredState = GenerateRandomAlteredState();
        choice.skillObject = new SkillObject(GetSkillSO(id), AppController.Instance.GetStatsManager().GetSkillData(id, inventoryType), tier,alteredState);

        return choice;
    }

    /// <summary>
    /// Candidates are equipped skills below tier 3 that are still in the given pool. The choice is
    /// built at tier 1, and ValidateChoices later sets it to the equipped tier plus one.
    /// </summary>
    private SkillChoice GenerateMutationUpgrade(List<int> availableIds)
    {
        SkillChoice choice = new SkillChoice();
        List<int> possibleUpgradeIds = new List<int>();

        foreach (SkillObject skill in skillObjects)
        {
            if (skill.tier < 3 && availableIds.Contains(skill.skillSO.id))
            {
                possibleUpgradeIds.Add(skill.skillSO.id);
            }
        }

        choice.placementOption = SkillPlacementOption.Upgrade;

        if (possibleUpgradeIds.Count == 0)
        {
            return null;
        }

        possibleUpgradeIds.Shuffle();

        int id = possibleUpgradeIds[0];

        choice.skillObject = new SkillObject(GetSkillSO(id), AppController.Instance.GetStatsManager().GetSkillData(id, inventoryType), 1,Effect.None);

        return choice;
    }

    /// <summary>
    /// The output follows skillSOs order, not the input order, and ids with no loaded asset are
    /// dropped.
    /// </summary>
    private List<int> GetPossibleIdsBasedOnFamily(List<int> possibleAvailableIds, MutationFamily family)
    {
        List<int> filteredIds = new List<int>();

        for (int i = 0; i < skillSOs.Length; i++)
        {
            if (possibleAvailableIds.Contains(skillSOs[i].id))
            {
                if (skillSOs[i].mutationFamily == family)
                {
                    filteredIds.Add(skillSOs[i].id);
                }
            }
        }

        return filteredIds;
    }
    private void ValidateAndUpateMutationChoices(List<SkillChoice> choices)
    {

        for (int i = 0; i < choices.Count; i++)
        {
            // An offered skill that is already equipped becomes an upgrade to the next tier,
            // capped at 3, and its random effect is cleared. With every slot full, a new skill
            // must replace one.
            if (IsSkillAlreadyEquipped(choices[i].skillObject.skillSO.id))
            {
                choices[i].skillObject.tier = Mathf.Clamp(GetSkillById(choices[i].skillObject.skillSO.id).tier + 1, 1, 3);
                choices[i].placementOption = SkillPlacementOption.Upgrade;
                choices[i].skillObject.alteredState = Effect.None;
            }
            else if (skillObjects.Count >= skillSlots.Count)
            {
                choices[i].placementOption = SkillPlacementOption.Replace;
            }
        }
    }
    /// <summary>
    /// Special is left out on purpose in the sense that it is only reached through
    /// ConvertToSpecialMutation.
    /// </summary>
    private List<MutationFamily> GetRandomFamilyMutationList()
    {
        List<MutationFamily> familyList = new List<MutationFamily>();

        familyList.Add(MutationFamily.Damage);
        familyList.Add(MutationFamily.Support);
        familyList.Add(MutationFamily.Deflect);

        familyList.Shuffle();

        return familyList;
    }
    #endregion
    #region Specimen Generation
    /// <summary>
    /// Offers up to two different skills for the character given in anyEnum. Each is an Add at tier
    /// 0 with no effect; specimens are never upgraded.
    /// </summary>
    private List<SkillChoice> GeneratePossibleSkillsSpecimen(int anyEnum)
    {
        List<SkillChoice> choices = new List<SkillChoice>();

        CharacterType character = (CharacterType)anyEnum;

        List<int> remainingAvailableSkills = availableSkillIds.Copy();

        for (int i = 0; i < 2; i++)
        {
            List<int> possibleAvailableIds = GetPossibleIdsBasedOnCharacter(remainingAvailableSkills, character);

            if (possibleAvailableIds.Count == 0)
            {
                return choices; //empty
            }

            possibleAvailableIds.Shuffle();

            int id = possibleAvailableIds[0];

            SkillChoice possibleChoice = new SkillChoice();

            possibleChoice.placementOption = SkillPlacementOption.Add;
            int tier = 0;

            possibleChoice.skillObject = new SkillObject(GetSkillSO(id), AppController.Instance.GetStatsManager().GetSkillData(id, inventoryType), tier,Effect.None);
            choices.Add(possibleChoice);
            remainingAvailableSkills.Remove(id);
        }

        return choices;
    }
    private List<int> GetPossibleIdsBasedOnCharacter(List<int> possibleAvailableIds, CharacterType character)
    {
        List<int> filteredIds = new List<int>();

        for (int i = 0; i < skillSOs.Length; i++)
        {
            if (possibleAvailableIds.Contains(skillSOs[i].id))
            {
                if (skillSOs[i].character == character)
                {
                    filteredIds.Add(skillSOs[i].id);
                }
            }
        }

        return filteredIds;
    }
    #endregion
    #region Essence Generation
    /// <summary>
    /// anyEnum is a World; None picks a random world index from 0 to 3. Up to two essences from
    /// that world are offered.
    /// </summary>
    private List<SkillChoice> GeneratePossibleSkillsBoss(int anyEnum)
    {
        List<SkillChoice> choices = new List<SkillChoice>();

        World world = (World)anyEnum;

        if(world == World.None)
        {
                world = GetRandomWorld();
        }

        List<int> remainingAvailableSkills = availableSkillIds.Copy();

        for (int i = 0; i < 2; i++)
        {
            List<int> possibleAvailableIds = GetPossibleIdsBasedOnWorld(remainingAvailableSkills, world);

            if (possibleAvailableIds.Count == 0)
            {
                return choices; //empty
            }

            possibleAvailableIds.Shuffle();

            int id = possibleAvailableIds[0];
            int tier = 1;
            SkillChoice possibleChoice = new SkillChoice();

            possibleChoice.placementOption = SkillPlacementOption.Add;

            // Once an essence is equipped, every option is offered one tier above skillObjects[0],
            // capped at 3. The first option becomes an upgrade of that essence while it is below
            // tier 3, and the others replace it. If the equipped essence is tier 1, the offer is
            // an upgrade to 2 plus a different essence at tier 2. At tier 3, both options are
            // replacements at tier 3.
            if(skillObjects.Count != 0 )
            {
                possibleChoice.placementOption = SkillPlacementOption.Replace;
                tier = Mathf.Clamp(skillObjects[0].tier + 1, 1, 3);
                if (i == 0 && skillObjects[0].tier < 3)
                {
                    id = skillObjects[0].skillSO.id;
                    possibleChoice.placementOption = SkillPlacementOption.Upgrade;
                }
            }
            

            possibleChoice.skillObject = new SkillObject(GetSkillSO(id), AppController.Instance.GetStatsManager().GetSkillData(id, inventoryType),tier, Effect.None);
            choices.Add(possibleChoice);
            // Removing the equipped id here has no effect when the world filter never contained
            // it.
            remainingAvailableSkills.Remove(id);
        }

        return choices;
    }

    private List<int> GetPossibleIdsBasedOnWorld(List<int> possibleAvailableIds, World world)
    {
        List<int> filteredIds = new List<int>();

        for (int i = 0; i < skillSOs.Length; i++)
        {
            if (possibleAvailableIds.Contains(skillSOs[i].id))
            {
                if (skillSOs[i].essenceFamily == world)
                {
                    filteredIds.Add(skillSOs[i].id);
                }
            }
        }

        return filteredIds;
    }

    private World GetRandomWorld()
    {
        int i = Random.Range(0, 4);
        return (World)i;
    }

    #endregion
    #region Statistics
    /// <summary>
    /// Divides by slot count, not by equipped count, so empty slots pull the average down. Two
    /// tier-3 skills in 4 slots average 1.5.
    /// </summary>
    private float GetTierAverage()
    {
        float tierSum = 0;

        foreach (SkillObject skill in skillObjects)
        {
            tierSum += skill.tier;
        }

        return tierSum / skillSlots.Count;
    }

    /// <summary>
    /// Counts equipped skills carrying this exact effect; passing Effect.None counts skills that
    /// have none.
    /// </summary>
    public int FindAlteredStateAmount(Effect alteredState)
    {
        int count = 0;

        foreach (SkillObject skill in skillObjects)
        {
            if (skill.alteredState == alteredState)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Each of the four effects is equally likely, 25% each.
    /// </summary>
    private Effect GenerateRandomAlteredState()
    {
        int rnd = Random.Range(0, 4);

        switch (rnd)
        {
            case 0:
                return Effect.Purify;
            case 1:
                return Effect.Weakness;
            case 2:
                return Effect.Volatile;
            case 3:
                return Effect.Freeze;
        }

        return Effect.None;
    }
    #endregion
    #region Getters

    /// <summary>
    /// Returns the first slot whose shown skill has this id, or null. Callers call methods on the
    /// result directly, so the id must be in a slot.
    /// </summary>
    private SkillSlot GetSkillSlotById(int id)
    {
        foreach (SkillSlot slot in skillSlots)
        {
            if(slot.GetSkillObject().skillSO.id == id)
            {
                return slot;
            }
        }

        return null;
    }
    private SkillObject GetSkillById(int id)
    {
        foreach (SkillObject skillObject in skillObjects)
        {
            if(skillObject.skillSO.id == id)
            {
                return skillObject;
            }
        }

        return null;
    }
    private bool IsSkillAlreadyEquipped(int id)
    {
        return GetSkillById(id) != null;
    }

    /// <summary>
    /// An unknown id logs a warning and returns the first loaded asset rather than null, so the
    /// caller gets a real but unrelated skill.
    /// </summary>
    public SkillSO GetSkillSO(int id)
    {
        for (int i = 0; i < skillSOs.Length; i++)
        {
            if(id == skillSOs[i].id)
            {
                return skillSOs[i];
            }
        }

        Debug.LogWarning("Skill SO with id " + id.ToString() + " not found." + "Returning first found instead");
        return skillSOs[0];
    }

    private bool ConvertToSpecialMutation()
    {
        // The base special chance from the general library plus the first value of DNA upgrade 10
        // when equipped. A roll of 0–99 that is at most this sum converts the offer. A sum of 10
        // passes on 11 of 100 rolls.
        int specialSkillProb = AppController.Instance.GetStatsManager().GetGeneralLibrary().run.specialSkillProb;

        List<int> specialSkillsFromDna;

        if (progression.GetDnaUpgrades().IsEquipped(10, true, out specialSkillsFromDna))
        {
            specialSkillProb += specialSkillsFromDna[0];
        }

        return Random.Range(0, 100) <= specialSkillProb;
    }

    /// <summary>
    /// Counts by equality with the slot count, which EquipSkill's layout keeps the equipped list
    /// from exceeding in display.
    /// </summary>
    public bool IsInventoyFull()
    {
        return skillObjects.Count == skillSlots.Count;
    }

    /// <summary>
    /// Returns the live list, not a copy, so a caller's changes alter the inventory itself.
    /// </summary>
    public List<SkillObject> GetSkillObjectList()
    {
        return skillObjects;
    }

    /// <summary>
    /// Also the live pool list: removals made by a caller affect what can be offered.
    /// </summary>
    public List<int> GetAvailableSkills()
    {
        return availableSkillIds;
    }

    public int GetAllSOsCount()
    {
        return skillSOs.Length;
    }
    #endregion
}

/// <summary>
/// One skill instance: its static asset, stat data, current tier and the altered-state effect it
/// rolled.
/// </summary>
public class SkillObject
{
    public SkillSO skillSO;
    public SkillData skillData;
    public int tier;

    public Effect alteredState;

    public SkillObject(SkillSO skillSO,SkillData skillData, int tier = 0,Effect alteredState = Effect.None)
    {
        this.skillSO = skillSO;
        this.skillData = skillData;
        this.tier = tier;
        this.alteredState = alteredState;
    }

    public void SetNameToLocalizedText(Localization.LocalizeTM localizedText)
    {
        // Keys are built as pattern + id + suffix (_name, _desc or _upgrade), and the text's
        // placeholders are then filled from skillData.
        localizedText.SetLocalizationKey(skillSO.localizationKeyPattern + skillSO.id.ToString() + "_name");
        UpdateLocalizedTextVariables(localizedText);
    }
    public void SetDescLocalizedText(Localization.LocalizeTM localizedText)
    {
        localizedText.SetLocalizationKey(skillSO.localizationKeyPattern + skillSO.id.ToString() + "_desc");
        UpdateLocalizedTextVariables(localizedText);
    }

    public void SetTierEffectToLocalizedText(Localization.LocalizeTM localizedText)
    {
        localizedText.SetLocalizationKey(skillSO.localizationKeyPattern + skillSO.id.ToString() + "_upgrade");
        UpdateLocalizedTextVariables(localizedText);
    }

    private void UpdateLocalizedTextVariables(Localization.LocalizeTM localizedText)
    {
        // Placeholder "<i>" is replaced with variables[i]: with variables 10 and 0.5, "<0>"
        // becomes "10" and "<1>" becomes "0.5".
        for (int i = 0; i < skillData.variables.Count; i++)
        {
            string repId = "<" + i.ToString() + ">";
            string val = skillData.variables[i].ToString();
            localizedText.ReplaceText(repId, val);
        }

        localizedText.SetColor(skillSO.GetDamageColor());
    }
}
