/*
 * Pickup orb that shows the visual for its reward type and, on interaction, grants the reward and
 * destroys itself. Start passes the serialized type and world to InitializeReward. That method
 * activates one visual and, for displayed mutations, prebuilds a single skill choice whose icon is
 * shown. PickOrb runs GiveReward, which heals, grants cells, opens attribute choices, or calls
 * CreateSkill. CreateSkill either shows the prebuilt choice or asks DnaBoardManager to generate
 * choices, and then OnRewardItemPicked is published.
 */
using Dorradex.Managers;
using UnityEngine;
using System.Collections.Generic;

public class RewardOrb : InteractiveObject
{
    /// <summary>
    /// Nothing assigns this field, so GetRewardId returns -1.
    /// </summary>
    private int id = -1;
    [SerializeField] private MutationFamily mutationFamily = MutationFamily.None;
    private SkillType skillType = SkillType.None;
    [SerializeField] private World essenceFamily = World.None;
    [SerializeField] private World targetWorld = World.None;
    /// <summary>
    /// Set only when a mutation is initialized with displayMutation. CreateSkill treats null as
    /// "generate fresh choices" and non-null as "show this prebuilt one".
    /// </summary>
    private List<SkillChoice> skillChoice;

    //Interface
    [SerializeField] private RewardItemType type;
    private AudioEntity audioEntity;

    [Header("MUTATION ORB")] [SerializeField]
    private SpriteRenderer iconSprite;

    /// <summary>
    /// Order matters: indices 0 to 4 are the Damage, Support, Deflect, Special and None mutation
    /// visuals, then 5 Nucleolus, 6 Trait, 7 Evolution, 8 Attribute and 9 MutationUpgrade. The list
    /// needs at least ten entries.
    /// </summary>
    [SerializeField] private List<GameObject> orbs;

    [Header("OTHER ORB")] [SerializeField] private GameObject healOrb;
    [SerializeField] private GameObject cellOrb;

    protected override void Start()
    {
        base.Start();
        trigger = GetComponent<SphereCollider>();
        audioEntity = GetComponent<AudioEntity>();
        // Start passes displayMutation false, so a scene-placed orb shows its family visual
        // without prebuilding a choice.
        InitializeReward(type, false, targetWorld);
    }

    protected override void Interact()
    {
        base.Interact();
        PickOrb();
    }

    public void InitializeReward(RewardItemType type, bool displayMutation = false, World world = World.None)
    {
        this.type = type;
        targetWorld = world;

        // Everything is hidden first so that re-initializing an orb switches rather than adds
        // visuals.
        foreach (var orb in orbs)
        {
            orb.SetActive(false);
        }

        if (type == RewardItemType.Mutation)
        {
            skillType = SkillType.Mutation;
            // A random family replaces only an unset family, and only when displayMutation is
            // requested. A serialized family or one given through SetMutationFamily is kept.
            if ((mutationFamily == MutationFamily.None) & displayMutation)
            {
                mutationFamily = GetRandomFamily();
            }

            switch (mutationFamily)
            {
                case MutationFamily.Damage:
                    orbs[0].SetActive(true);
                    break;
                case MutationFamily.Support:
                    orbs[1].SetActive(true);
                    break;
                case MutationFamily.Deflect:
                    orbs[2].SetActive(true);
                    break;
                case MutationFamily.Special:
                    orbs[3].SetActive(true);
                    break;
                case MutationFamily.None:
                    orbs[4].SetActive(true);
                    break;
            }
        }
        else if (type == RewardItemType.Nucleolus)
        {
            orbs[5].SetActive(true);
            skillType = SkillType.Essence;
            // Stored for the orb, but CreateSkill builds essence choices from targetWorld, not
            // from this field.
            essenceFamily = RunManager.Instance.GetCurrentWorld();
        }
        else if (type == RewardItemType.Trait)
        {
            orbs[6].SetActive(true);
        }
        else if (type == RewardItemType.Evolution)
        {
            orbs[7].SetActive(true);
            skillType = SkillType.Specimen;
        }
        else if (type == RewardItemType.Attribute)
        {
            // These types return before the icon setup. skillType is left as it was, so
            // CreateSkill identifies the upgrade orb by type instead.
            orbs[8].SetActive(true);
            return;
        }
        else if (type == RewardItemType.MutationUpgrade)
        {
            orbs[9].SetActive(true);
            return;
        }
        else if (type == RewardItemType.Health)
        {
            healOrb.SetActive(true);
            return;
        }
        else if (type == RewardItemType.Cells)
        {
            cellOrb.SetActive(true);
            return;
        }
        
        // The icon shows for mutation, nucleolus and evolution orbs and is hidden for traits.
        iconSprite.gameObject.SetActive(!(type == RewardItemType.Trait));

        if(displayMutation && type == RewardItemType.Mutation)
        {
            // Prebuilding one choice lets the icon preview the exact mutation that the pickup will
            // offer.
            skillChoice = RunManager.Instance.GetDnaBoardManager().GenerateSingleSkillChoice(SkillType.Mutation, (int)mutationFamily, false);
            iconSprite.sprite = skillChoice[0].skillObject.skillSO.icon;
        }
    }

    public void PickOrb()
    {
        // The reward is granted before the event fires and before the object is destroyed.
        GiveReward();
        eventBus.Publish(new OnRewardItemPicked(type));
        Destroy(gameObject);
    }

    private void GiveReward()
    {
        var libraries = AppController.Instance.GetStatsManager().GetGeneralLibrary();
        if (type == RewardItemType.Health)
        {
            audioEntity.Play("heal");
            RunManager.Instance.GetActivePlayer().HealPercentatge(libraries.run.healthOrbHealingPerc);
        }
        else if (type == RewardItemType.Cells)
        {
            audioEntity.Play("cells");
            AppController.Instance.GetProgressionManager().EarnCells(libraries.run.cellOrbDropQuantity);
            RunManager.Instance.GetParticleManager().DisplayCurrencyQuantity(libraries.run.cellOrbDropQuantity, CurrencyType.Cells, RunManager.Instance.GetActivePlayer().GetPosition());
        }
        else if (type == RewardItemType.Attribute)
        {
            // Attribute orbs open attribute choices and return before the skill path and its
            // particles.
            audioEntity.Play("mutation");
            RunManager.Instance.GetDnaBoardManager().GenerateAttributeChoices();
            return;
        }
        else
        {
            audioEntity.Play("mutation");
            RunManager.Instance.GetActivePlayer().GetParticles().orbPickUp.Play();
            CreateSkill();
        }
    }

    private void CreateSkill()
    {
        // No prebuilt choice exists, so choices are generated for whichever category the orb maps
        // to.
        if (skillChoice == null)
        {
            if (skillType == SkillType.Mutation)
            {
                RunManager.Instance.GetDnaBoardManager().GenerateAndDisplayChoices(SkillType.Mutation, (int)mutationFamily);
            }

            if (skillType == SkillType.Essence)
            {
                // Essence choices use the world passed to InitializeReward, cast to its enum
                // index.
                RunManager.Instance.GetDnaBoardManager().GenerateAndDisplayChoices(SkillType.Essence, (int)targetWorld);
            }

            if (skillType == SkillType.Specimen)
            {
                RunManager.Instance.GetDnaBoardManager().GenerateAndDisplayChoices(SkillType.Specimen, (int)AppController.Instance.GetSceneCharacter());
            }

            // Checked by type because InitializeReward sets no skillType for upgrade orbs. The -1
            // argument is passed through unchanged.
            if (type == RewardItemType.MutationUpgrade)
            {
                RunManager.Instance.GetDnaBoardManager().GenerateAndDisplayUpgradeChoices(SkillType.Mutation, -1);
            }
        }
        else
        {
            RunManager.Instance.GetDnaBoardManager().DisplaySkillChoices(skillChoice);
        }
    }

    public SkillObject GetSkillObject()
    {
        // Requires a prebuilt skillChoice, which exists only for mutation orbs initialized with
        // displayMutation.
        return skillChoice[0].skillObject;
    }

    public int GetRewardId()
    {
        return id;
    }

    public Sprite GetRewardSprite()
    {
        return iconSprite.sprite;
    }

    public RewardItemType GetRewardType()
    {
        return type;
    }

    public void SetMutationFamily(MutationFamily family)
    {
        this.mutationFamily = family;
    }

    public MutationFamily GetRandomFamily()
    {
        // The integer Range excludes its upper bound, so only 0, 1 or 2 come back; Special is
        // never chosen here.
        int num = UnityEngine.Random.Range(0, 3);
        switch (num)
        {
            case 0 : return MutationFamily.Damage;
            case 1 : return MutationFamily.Deflect;
            case 2 : return MutationFamily.Support;
            default : return MutationFamily.Damage;
        }
    }
}
