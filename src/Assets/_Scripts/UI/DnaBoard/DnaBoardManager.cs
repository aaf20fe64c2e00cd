/*
 * Owns the run's skill inventories, the skill components spawned under the player, and three
 * attribute levels. InitializeDnaBoardManager must run before anything else: it fetches managers,
 * initializes inventories, restores saved skills and attribute levels when a run save exists, sets
 * up the board UI and altered-state totals, then publishes OnTableLoaded. Reward pickups call the
 * Generate/Display methods, which set selectingSkill while a choice is open. EquipSkill,
 * UpgradeSkill and IncreaseAttribute clear it again. Any change to mutation altered states is
 * pushed to AlteredStatesManager through UpdateAlteredStateValues.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class DnaBoardManager : MonoBehaviour
{
    private IEventBus eventBus;
    
    [SerializeField] private DnaBoardUIManager dnaBoardUIManager;
    [SerializeField] private AlteredStatesManager alteredStatesManager;
    /// <summary>
    /// Looked up by inventoryType; the first match wins, and a type with no entry yields null.
    /// Every SkillType used by callers therefore needs an inventory here.
    /// </summary>
    [SerializeField] private List<SkillInventory> skillInventories;

    private ProgressionManager progression;
    private GeneralLibrary generalLibrary;
    private PlayerBehaviour player;
    /// <summary>
    /// One spawned component per equipped SkillObject. RemoveInstancedSkill matches entries by
    /// reference, and GetInstancedSkill matches them by id and type.
    /// </summary>
    private List<Skill> instancedSkills;

    /// <summary>
    /// Each level counts picks of that attribute. Attack, deflect and health read
    /// generalLibrary.attributes at indices 0, 1 and 2.
    /// </summary>
    private int attackAttributeLevel;
    private int deflectAttributeLevel;
    private int healthAttributeLevel;
    
    /// <summary>
    /// True while a skill or attribute choice is on screen.
    /// </summary>
    private bool selectingSkill;

    public void InitializeDnaBoardManager()
    {
        eventBus = AppController.Instance.GetEventManager();
        
        instancedSkills = new List<Skill>();
        progression = AppController.Instance.GetProgressionManager();
        generalLibrary = AppController.Instance.GetStatsManager().GetGeneralLibrary();
        player = RunManager.Instance.GetActivePlayer();

        foreach (var inventory in skillInventories)
        {
            inventory.InitializeInventory(progression);
        }

        if (progression.CheckRunSaved())
        {
            foreach (var skillSave in progression.GetRunSaveData().skills)
            {
                var skillObject = new SkillObject(GetInventoryBasedOnType(skillSave.skillType).GetSkillSO(skillSave.id),
                    AppController.Instance.GetStatsManager().GetSkillData(skillSave.id, skillSave.skillType),skillSave.tier, skillSave.alteredState);
                // Each restored skill goes through EquipSkill, so it is also spawned and announced
                // with OnSkillEquipped.
                EquipSkill(skillObject);
            }
        }

        if (progression.CheckRunSaved())
        {
            attackAttributeLevel = progression.GetRunSaveData().attackLevel;
            deflectAttributeLevel = progression.GetRunSaveData().deflectLevel;
            healthAttributeLevel = progression.GetRunSaveData().healthLevel;
            // Each saved level applies its summed bonus in one call. That total equals the
            // per-level increments IncreaseAttribute would have added one pick at a time.
            player.IncreaseAttackDamage(ConvertAttributeLevelToIncrement(0, attackAttributeLevel));
            player.IncreaseDeflectDamage(ConvertAttributeLevelToIncrement(1, deflectAttributeLevel));
            player.IncreaseMaxHealth(ConvertAttributeLevelToIncrement(2, healthAttributeLevel), false);
            player.UpdateHealthBar();
        }
        dnaBoardUIManager.InitilaizeBoardUI(this);
        // Runs with or without a save, so a new run shows all three levels at zero.
        dnaBoardUIManager.UpdateAttributeUI(MutationFamily.Damage, attackAttributeLevel, false);
        dnaBoardUIManager.UpdateAttributeUI(MutationFamily.Deflect, deflectAttributeLevel, false);
        dnaBoardUIManager.UpdateAttributeUI(MutationFamily.Support, healthAttributeLevel, false);

        alteredStatesManager.Init();
        // Runs after skills are restored, so the totals include saved mutations.
        UpdateAlteredStateValues();

        eventBus.Publish(new OnTableLoaded());
    }

    //ATTRIBUTES
    public void GenerateAttributeChoices()
    {
        dnaBoardUIManager.GetMutationSelection().DisplayAttributeChoices();
        selectingSkill = true;
    }

    public void IncreaseAttribute(MutationFamily family)
    {
        switch (family)
        {
            case MutationFamily.Damage:
                // The level is raised before the lookup, so the first pick (0 to 1) reads
                // value[0].
                attackAttributeLevel++;
                player.IncreaseAttackDamage(ReturnAttributeValueBaseOnLevel(attackAttributeLevel, 0));
                dnaBoardUIManager.UpdateAttributeUI(MutationFamily.Damage, attackAttributeLevel);
                eventBus.Publish(new OnAttributeIncreased(family, attackAttributeLevel));
                break;
            case MutationFamily.Deflect:
                deflectAttributeLevel++;
                player.IncreaseDeflectDamage(ReturnAttributeValueBaseOnLevel(deflectAttributeLevel, 1));
                dnaBoardUIManager.UpdateAttributeUI(MutationFamily.Deflect, deflectAttributeLevel);
                eventBus.Publish(new OnAttributeIncreased(family, deflectAttributeLevel));
                break;
            case MutationFamily.Support:
                healthAttributeLevel++;
                player.IncreaseMaxHealth(ReturnAttributeValueBaseOnLevel(healthAttributeLevel, 2), true);
                dnaBoardUIManager.UpdateAttributeUI(MutationFamily.Support, healthAttributeLevel);
                eventBus.Publish(new OnAttributeIncreased(family, healthAttributeLevel));
                break;
        }

        selectingSkill = false;
    }

    /// <summary>
    /// Example: values [5, 5, 10] at level 5 give 5 + 5 + 10 + 10 + 10 = 40. Levels past the list
    /// repeat its last entry, and level 0 returns 0.
    /// </summary>
    public int ConvertAttributeLevelToIncrement(int att, int level)
    {
        int amount = 0;
        for (int i = 0; i < level; i++)
        {
            if (i < generalLibrary.attributes[att].value.Count)
            {
                amount += generalLibrary.attributes[att].value[i];
            }
            else
            {
                amount += generalLibrary.attributes[att].value[generalLibrary.attributes[att].value.Count - 1];
            }
        }
        return amount;
    }

    private int ReturnAttributeValueBaseOnLevel(int level, int familyId)
    {
        // Expects level of at least 1. Example: with three values, level 4 returns value[2].
        if (level <= generalLibrary.attributes[familyId].value.Count)
        {
            return generalLibrary.attributes[familyId].value[level - 1];
        }
        else
        {
            return generalLibrary.attributes[familyId].value[generalLibrary.attributes[familyId].value.Count - 1];
        }
    }

    //MANAGE INVENTORIES
    public void UpdateAlteredStateValues()
    {
        // Only the Mutation inventory is counted toward the altered-state totals.
        alteredStatesManager.UpdateAlteredStateValue(Effect.Purify,
            GetInventoryBasedOnType(SkillType.Mutation).FindAlteredStateAmount(Effect.Purify));
        alteredStatesManager.UpdateAlteredStateValue(Effect.Weakness,
            GetInventoryBasedOnType(SkillType.Mutation).FindAlteredStateAmount(Effect.Weakness));
        alteredStatesManager.UpdateAlteredStateValue(Effect.Volatile,
            GetInventoryBasedOnType(SkillType.Mutation).FindAlteredStateAmount(Effect.Volatile));
        alteredStatesManager.UpdateAlteredStateValue(Effect.Freeze,
            GetInventoryBasedOnType(SkillType.Mutation).FindAlteredStateAmount(Effect.Freeze));
    }

    public void EquipSkill(SkillObject skillObject)
    {
        // The inventory records the skill before its component is spawned. Totals are refreshed
        // afterward so they include the new skill's altered state.
        GetInventoryBasedOnType(skillObject.skillSO.type).EquipSkill(skillObject);
        CreateSkill(skillObject);
        selectingSkill = false;
        UpdateAlteredStateValues();
        eventBus.Publish(new OnSkillEquipped(SkillPlacementOption.Add));
    }

    public void UpgradeSkill(SkillObject skillToUpgrade)
    {
        GetInventoryBasedOnType(skillToUpgrade.skillSO.type).UpgradeSkill(skillToUpgrade);
        // Expects a spawned component with the same id and type; otherwise the lookup returns
        // null.
        GetInstancedSkill(skillToUpgrade.skillSO.id, skillToUpgrade.skillSO.type).UpdateSkillStackValues();
        selectingSkill = false;
        eventBus.Publish(new OnSkillEquipped(SkillPlacementOption.Upgrade));
    }

    public void ReplaceSkill(SkillObject skillToReplace, SkillObject newSkill)
    {
        // The old skill is removed and its component destroyed before the new one is equipped and
        // spawned.
        RemoveSkillFromInventory(skillToReplace);
        EquipSkill(newSkill);
    }

    public void RemoveSkillFromInventory(SkillObject skillObject)
    {
        GetInventoryBasedOnType(skillObject.skillSO.type).RemoveSkill(skillObject);
        RemoveInstancedSkill(skillObject);
    }

    public void UpdateAlteredState(SkillObject skillObject, Effect alteredState)
    {
        GetInventoryBasedOnType(skillObject.skillSO.type).UpdateAlteredState(skillObject, alteredState);
        UpdateAlteredStateValues();
    }

    public List<SkillChoice> GenerateSingleSkillChoice(SkillType skillType, int anyEnum, bool forceUpgrade = false)
    {
        // Only the first generated choice is kept.
        var choices = GetInventoryBasedOnType(skillType).GenerateSingleSkill(anyEnum, forceUpgrade);
        List<SkillChoice> skill = new List<SkillChoice>();
        skill.Add(choices[0]);
        return skill;
    }

    public void DisplaySkillChoices(List<SkillChoice> skillChoices)
    {
        // An empty list opens nothing and leaves selectingSkill unchanged.
        if (skillChoices.Count == 0)
        {
            return;
        }
        // The first choice's type picks the inventory that validates the whole list.
        GetInventoryBasedOnType(skillChoices[0].skillObject.skillSO.type).ValidateChoices(skillChoices);
        dnaBoardUIManager.GetMutationSelection().DisplaySkillChoices(skillChoices);
        selectingSkill = true;
    }
    
    public void GenerateAndDisplayChoices(SkillType skillType, int anyEnum)
    {
        var choices = GetInventoryBasedOnType(skillType).GenerateMultipleSkills(anyEnum);
        DisplaySkillChoices(choices);
    }

    public void GenerateAndDisplayUpgradeChoices(SkillType skillType, int anyEnum)
    {
        var choices = GetInventoryBasedOnType(skillType).GenerateMultipleSkillUpgrades(anyEnum);
        DisplaySkillChoices(choices);
    }

    //INSTANCED SKILLS

    public void CreateSkill(SkillObject skillObject)
    {
        // Spawned under the player root; the reference is kept so later upgrades and removals can
        // find it.
        var skill = Instantiate(skillObject.skillSO.prefab, RunManager.Instance.GetPlayerRoot())
            .GetComponent<Skill>();

        skill.InitData(skillObject);
        instancedSkills.Add(skill);
    }

    private void RemoveInstancedSkill(SkillObject skillObject)
    {
        foreach (var instanced in instancedSkills)
        {
            // Compared by reference. Returning right after Remove avoids continuing a foreach over
            // a list that has just changed.
            if (instanced.GetSkillObject() == skillObject)
            {
                instancedSkills.Remove(instanced);
                instanced.DestroySkill();
                return;
            }
        }
    }

    private Skill GetInstancedSkill(int id, SkillType type)
    {
        foreach (var instanced in instancedSkills)
        {
            if (instanced.GetId() == id && instanced.GetSkillType() == type)
            {
                return instanced;
            }
        }

        return null;
    }

    /// <summary>
    /// Flattens every inventory into records of id, tier, type and altered state, the fields
    /// InitializeDnaBoardManager reads back.
    /// </summary>
    public List<SkillSaveData> SaveInventories()
    {
        var skills = new List<SkillSaveData>();
        foreach (var inventory in skillInventories)
        {
            foreach (var skill in inventory.GetSkillObjectList())
            {
                var data = new SkillSaveData();
                data.id = skill.skillSO.id;
                data.tier = skill.tier;
                data.skillType = skill.skillSO.type;
                data.alteredState = skill.alteredState;
                skills.Add(data);
            }
        }

        return skills;
    }

    // GETTERS
    public DnaBoardUIManager GetDnaBoardUIManager()
    {
        return dnaBoardUIManager;
    }

    public AlteredStatesManager GetAlteredStatesManager()
    {
        return alteredStatesManager;
    }

    public SkillInventory GetInventoryBasedOnType(SkillType type)
    {
        foreach (var inventory in skillInventories)
        {
            if (inventory.inventoryType == type)
            {
                return inventory;
            }
        }

        return null;
    }

    public bool IsSelectinAnySkill()
    {
        return selectingSkill;
    }

    public void SetSelectingSkill(bool state)
    {
        selectingSkill = state;
    }

    public int GetAttributeLevel(MutationFamily family)
    {
        if (family == MutationFamily.Damage)
        {
            return attackAttributeLevel;
        }
        else if (family == MutationFamily.Deflect)
        {
            return deflectAttributeLevel;
        }
        else if (family == MutationFamily.Support)
        {
            return healthAttributeLevel;
        }
        else
        {
            // Families without an attribute, such as Special, report 0.
            return 0;
        }
    }
}
