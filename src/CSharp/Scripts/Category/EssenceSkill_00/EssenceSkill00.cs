/*
 * Builds a damage area with the player as its source at start and keeps it inactive until the
 * essence is used. On use the area is switched on, sized by the tier-scaled range and given damage
 * from the player's base max health. While active it follows the player's particle root every
 * frame. It switches off after the configured duration or on an earlier stop.
 */
using UnityEngine;

public class EssenceSkill00 : Skill
{
    int damagePerc;
    float tickTime;
    float range;
    float duration;
    float rangeInc;

    float currRange;

    [SerializeField]
    GameObject areaBonesDS;

    AreaBehaviour area;

    void Start()
    {
        //initialization of values, skillactive and skillpassive (we have the index in skillObj)
        damagePerc = (int)skillData.variables[0];
        tickTime = skillData.variables[1];
        range = skillData.variables[2];
        duration = skillData.variables[3];
        rangeInc = skillData.variables[4];

        // Parented to the player root and given its source and tick time once here. Each use then
        // only sets damage and size.
        area = Instantiate(areaBonesDS, playerRoot).GetComponent<AreaBehaviour>();
        area.SetInitialSource(Source.Player);
        area.SetTickTime(tickTime);
        area.gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        if (area.gameObject.activeSelf)
        {
            // Done in LateUpdate so the area takes the particle root's position after movement for
            // the frame.
            area.SetPosition(player.GetParticlesRoot().position);
        }
    }

    protected override void UseEssence()
    {
        base.UseEssence();

        area.gameObject.SetActive(true);
        // A base max health of 200 with damagePerc 10 gives 20.
        area.SetDamage(player.GetBaseMaxHealth()*damagePerc*0.01f, MutationFamily.Support);
        area.SetSize(currRange);

        // StopEssence cancels pending invokes, so an earlier stop also clears this timer.
        Invoke("StopEssence", duration);
    }

    protected override void StopEssence()
    {
        base.StopEssence();

        CancelInvoke();

        area.gameObject.SetActive(false);
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 uses the base range. Tier 3 with rangeInc 1.5 adds 3.
        currRange = range + (skillObject.tier - 1) * rangeInc;

    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        StopEssence();

        Destroy(area.gameObject);
    }
}
