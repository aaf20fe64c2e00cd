/*
 * Turns on a jetpack effect for a tier-scaled duration. During it, attack and deflect damage rise
 * by fixed percentages and dash regen is reduced by 100. All of it is reversed when the essence
 * stops.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class EssenceSkill17 : Skill
{
    float duration;
    int attackDmgIncPerc;
    int deflectDmgIncPerc;
    float durationInc;

    float currDuration;

    GameObject jetpack;
    bool jetpackActive;

    [SerializeField]
    GameObject jetpackFX;

    private void Start()
    {
        //initialization of values, skillactive and skillpassive (we have the index in skillObj)
        duration = skillData.variables[0];
        attackDmgIncPerc = (int)skillData.variables[1];
        deflectDmgIncPerc = (int)skillData.variables[2];
        durationInc = skillData.variables[3];

        // Parented to the rotation root so the effect turns with the player.
        jetpack = Instantiate(jetpackFX, player.GetRotationRoot());
        jetpack.SetActive(false);
    }

    protected override void UseEssence()
    {
        base.UseEssence();

        jetpack.SetActive(true);
        player.ReduceDashRegen(100);
        player.IncreaseAttackDamage(attackDmgIncPerc);
        player.IncreaseDeflectDamage(deflectDmgIncPerc);

        Invoke("StopEssence", currDuration);

        jetpackActive = true;
    }

    public override void UpdateSkillStackValues()
    {
        currDuration = duration + (skillObject.tier - 1) * durationInc;
    }

    protected override void StopEssence()
    {
        base.StopEssence();

        CancelInvoke();

        // The flag makes the reversal happen once, so a timed stop followed by StopEssence from
        // removal doesn't subtract the bonuses twice.
        if (jetpackActive)
        {
            jetpackActive = false;
            jetpack.SetActive(false);
            // Reversed by calling the same methods used to apply the changes, with negated values.
            player.IncreaseAttackDamage(-attackDmgIncPerc);
            player.IncreaseDeflectDamage(-deflectDmgIncPerc);
            player.ReduceDashRegen(-100);
        }
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        StopEssence();

        Destroy(jetpack);
    }
}
