/*
 * When the essence is used, places a web area at the player, sized by tier, that deals a
 * percentage of the player's base max health.
 */
using UnityEngine;

public class EssenceSkill25 : Skill
{
    private int damagePerc;
    private float range, rangeInc, currRange;
    private AreaBehaviour area;

    [SerializeField] private GameObject bigCobwebDS;
    [SerializeField] private AudioEntity audioEntity;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        range = skillData.variables[1];
        rangeInc = skillData.variables[2];

        // One area is created and hidden at start, and each use moves and re-enables that same
        // instance.
        area = Instantiate(bigCobwebDS, playerRoot).GetComponent<AreaBehaviour>();
        area.gameObject.SetActive(false);
    }

    protected override void UseEssence()
    {
        base.UseEssence();

        area.transform.position = player.transform.position;
        area.gameObject.SetActive(true);
        area.SetSize(currRange);
        // damagePerc is a whole percent, so 200 max health at 25 gives 200 × 25 × 0.01 = 50.
        area.SetDamage(player.GetBaseMaxHealth() * damagePerc * 0.01f, MutationFamily.Support);

        audioEntity.Play("web");
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 uses the base range, and each tier above it adds one rangeInc.
        currRange = range + (skillObject.tier - 1) * rangeInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        Destroy(area.gameObject);
    }
}
