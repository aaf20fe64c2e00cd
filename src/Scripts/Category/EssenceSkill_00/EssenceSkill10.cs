/*
 * Places a protective pond effect at the player's feet. While it plays and the player stays within
 * range of its centre, the player is healed a flat amount on a timer and takes reduced damage.
 * Leaving the range or stopping the essence resets the heal timer and reverses the reduction. The
 * pond lasts the tier-scaled duration.
 */
using UnityEngine;

public class EssenceSkill10 : Skill
{
    float range;
    int reduction;
    int duration;
    int heal;
    float healTickTime;
    float durationInc;

    float currDuration;

    [SerializeField]
    GameObject protectivePondFX;

    ParticleSystem areaFX;

    bool reductionApplied;
    float timer;

    void Start()
    {
        //initialization of values, skillactive and skillpassive (we have the index in skillObj)
        range = skillData.variables[0];
        reduction = (int)skillData.variables[1];
        // Cast to int, so a fractional value is truncated, for example 5.5 becomes 5.
        duration = (int)skillData.variables[2];
        heal = (int)skillData.variables[3];
        healTickTime = skillData.variables[4];
        durationInc = skillData.variables[5];

        areaFX = Instantiate(protectivePondFX, playerRoot).GetComponent<ParticleSystem>();
    }

    private void LateUpdate()
    {
        if (areaFX.isPlaying)
        {
            // Distance is measured in 3D, so the pond's height of 0.2 is part of it.
            if (Vector3.Distance(player.GetPosition(), areaFX.transform.position) <= range)
            {
                AddEffects();
            }
            else
            {
                RemoveEffects();
            }
        }
    }

    protected override void UseEssence()
    {
        base.UseEssence();

        Vector3 pos = player.GetPosition(); 
        pos.y = 0.2f;
        areaFX.transform.position = pos;
        // The effect is scaled by the same range used for the distance check.
        areaFX.transform.localScale = Vector3.one * range;
        areaFX.Play();

        Invoke("StopEssence", currDuration);
    }

    void AddEffects()
    {
        timer += Time.deltaTime;
        // The timer resets to zero after a heal, so any time past healTickTime is dropped.
        if (timer >= healTickTime)
        {
            player.Heal(heal, false);
            timer = 0;
        }

        // The flag applies the reduction once per stay inside rather than every frame, pairing it
        // with a single reversal in RemoveEffects.
        if (!reductionApplied)
        {
            player.ReduceDamageTaken(reduction);
            reductionApplied = true;
        }
    }

    void RemoveEffects()
    {
        timer = 0;

        if (reductionApplied)
        {
            player.ReduceDamageTaken(-reduction);
            reductionApplied = false;
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 lasts duration seconds, and each further tier adds durationInc.
        currDuration = duration + (skillObject.tier - 1) * durationInc;
    }

    protected override void StopEssence()
    {
        base.StopEssence();

        CancelInvoke();

        areaFX.Stop();
        // Clear removes particles already emitted, so the pond disappears at once.
        areaFX.Clear();

        RemoveEffects();
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        StopEssence();

        Destroy(areaFX.gameObject);
    }
}
