/*
 * Grants a temporary speed boost once the player parries enough projectiles within one deflect
 * cycle, with a particle effect shown while it lasts. OnPlayerDeflect starts a new cycle by
 * clearing the counter and the once-per-cycle flag. OnPlayerParry counts parries and fires the
 * boost at most once per cycle, and never while a boost is already active. CancelSpeed, scheduled
 * by Invoke, removes the boost. The duration grows with skill tier.
 */
using Dorradex.Managers;
using UnityEngine;

#pragma warning disable 1591

public class NeutralSkill78 : Skill
{
    [SerializeField] private ParticleSystem speedBonusPrefab;

    private int bulletsToDeflect;
    private int speedPercInc;
    private float duration;
    private float durationInc;
    private float currDuration;
    /// <summary>
    /// Limits the boost to once per deflect cycle, even after the boost has ended.
    /// </summary>
    private bool alreadyDeflected;
    private int counter;
    /// <summary>
    /// Prevents a second boost from stacking on top of one that is still running.
    /// </summary>
    private bool speedIncreased;
    private ParticleSystem speedBonusFX;


    private void Start()
    {
        bulletsToDeflect = (int) skillData.variables[0];
        speedPercInc = (int) skillData.variables[1];
        duration = skillData.variables[2];
        durationInc = skillData.variables[3];

        speedBonusFX = Instantiate(speedBonusPrefab, playerRoot);
        speedBonusFX.transform.parent = player.transform;
        speedBonusFX.transform.localPosition = Vector3.up;

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        Destroy(speedBonusFX.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected = false;
        counter = 0;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        counter++;

        // Example: with bulletsToDeflect 3, the third parry of a cycle triggers the boost, and
        // later parries do nothing until the next deflect.
        if (!speedIncreased
            && !alreadyDeflected
            && counter >= bulletsToDeflect)
        {
            alreadyDeflected = true;
            speedIncreased = true;

            player.IncreaseSpeed(speedPercInc);
            // Invoke looks the method up by its string name. Renaming CancelSpeed without updating
            // this string would leave the boost on permanently.
            Invoke("CancelSpeed", currDuration);

            speedBonusFX.Play();
        }
    }

    private void CancelSpeed()
    {
        // Subtracts the same percentage that was added, which exactly undoes the boost.
        player.IncreaseSpeed(-speedPercInc);
        speedIncreased = false;

        speedBonusFX.Stop();
    }

    public override void UpdateSkillStackValues()
    {
        currDuration = duration + (skillObject.tier - 1) * durationInc;
    }
}
