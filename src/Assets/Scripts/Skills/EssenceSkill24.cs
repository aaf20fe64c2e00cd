/*
 * Wraps the player in a rock effect while the essence is active and makes the player invincible
 * for a duration that grows with tier. Start spawns both particle systems under playerRoot.
 * UseEssence starts the rock effect and schedules StopEssence after currDuration, and LateUpdate
 * keeps the rock on the player while it runs. StopEssence then replaces the rock with the break
 * effect at the rock's last position.
 */
using UnityEngine;

public class EssenceSkill24 : Skill
{
    private float duration, durationInc, currDuration;
    private ParticleSystem rockPS, rockPSDestroy;
    private bool essenceActive;

    [SerializeField] private ParticleSystem rockEffectPrefab, rockEffectDestroyPrefab;
    [SerializeField] private AudioEntity audioEntity;

    private void Start()
    {
        duration = skillData.variables[0];
        durationInc = skillData.variables[1];

        rockPS = Instantiate(rockEffectPrefab, playerRoot);
        rockPSDestroy = Instantiate(rockEffectDestroyPrefab, playerRoot);
    }

    protected override void UseEssence()
    {
        base.UseEssence();

        essenceActive = true;
        // currDuration is 0 until UpdateSkillStackValues has run.
        player.ApplyInvencibility(currDuration);

        audioEntity.Play("rockBreak", rockPS.transform.position);
        rockPS.transform.position = player.transform.position;
        rockPS.Play();
        Invoke("StopEssence", currDuration);
    }

    private void LateUpdate()
    {
        if (essenceActive)
        {
            // LateUpdate runs after the frame's movement, so the rock sits one unit above where
            // the player ends the frame.
            rockPS.transform.position = player.transform.position + Vector3.up;
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 gives the base duration; duration 3, durationInc 0.5 and tier 3 give 3 + 2 × 0.5
        // = 4.
        currDuration = duration + (skillObject.tier - 1) * durationInc;
    }

    protected override void StopEssence()
    {
        base.StopEssence();
        // Cancels the pending scheduled StopEssence, so an early stop is not followed by a second
        // one.
        CancelInvoke();

        essenceActive = false;

        rockPS.Stop();
        rockPS.Clear();

        // Copied before rockPS moves again, so the break effect appears where the rock last
        // followed the player.
        rockPSDestroy.transform.position = rockPS.transform.position;
        rockPSDestroy.Play();
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        // Must come before the Destroy calls, because StopEssence still uses both particle
        // systems.
        StopEssence();
        Destroy(rockPS.gameObject);
        Destroy(rockPSDestroy.gameObject);
    }
}
