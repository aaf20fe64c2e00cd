/*
 * Fires two extra copies of the slasher's sword whenever the slasher uses rage with its own sword,
 * one copy turned by angleOffset to each side of the original. Start reads the percentage and the
 * angle, builds two inactive copies from the sword's own object and subscribes to the rage event.
 * The handler reuses those same two copies for every rage, so later rages relaunch them instead of
 * spawning more.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class SpecimenSkill13 : Skill
{
    private Slasher slasher;
    private List<ProjectileBehaviour> swords;
    private int damagePerc;
    private float angleOffset;
    private void Start()
    {
        // skillData.variables[0] is a percentage of base deflect damage, truncated to an int, and
        // variables[1] is the turn in degrees.
        damagePerc = (int)skillData.variables[0];
        angleOffset = skillData.variables[1];

        slasher = (Slasher)player;

        swords = new List<ProjectileBehaviour>();

        // Copy 0 is later shot at +angleOffset and copy 1 at -angleOffset, so exactly two copies
        // are made.
        InstantiateSword(slasher.GetSword().gameObject);
        InstantiateSword(slasher.GetSword().gameObject);

        eventManager.Subscribe<OnSlasherUseRage>(OnSlasherUseRage);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnSlasherUseRage>(OnSlasherUseRage);
    }

    private void OnSlasherUseRage(OnSlasherUseRage eventData)
    {
        // Only rage whose damage source is the slasher's own sword triggers the copies.
        if (eventData.DamageSource == slasher.GetSword())
        {
            ProjectileBehaviour mainSword = (ProjectileBehaviour)eventData.DamageSource;
            ShootSword(mainSword, 0, angleOffset);
            ShootSword(mainSword, 1, -angleOffset);
        }
    }


    private void InstantiateSword(GameObject prefab)
    {
        Transform parent = RunManager.Instance.GetPlayerRoot();
        GameObject inst = Instantiate(prefab, parent);
        ProjectileBehaviour pb = inst.GetComponent<ProjectileBehaviour>();
        pb.gameObject.SetActive(false);
        swords.Add(pb);
    }

    private void ShootSword(ProjectileBehaviour mainSword, int i, float angleOffset)
    {
        // Deactivating first means the activation also happens when the copy is still active from
        // an earlier rage.
        swords[i].gameObject.SetActive(false);
        swords[i].gameObject.SetActive(true);

        // The main sword's direction is rotated about the world up axis, e.g. angleOffset 15 gives
        // 15 and -15 degrees; damage is base deflect damage times damagePerc percent, so 40 with
        // 50 gives 20.
        Vector3 dir = Quaternion.AngleAxis(angleOffset * 1, Vector3.up) * mainSword.GetDirection();
        swords[i].Shoot(mainSword.GetPosition(), dir, mainSword.GetSpeed(),
        player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect, true);
    }
}
