/*
 * Builds a ring of orbiting boomerangs around the player as boomerang parries add up. Each further
 * deflectsNeeded parries adds one boomerang, and all active ones are re-spaced evenly on a circle.
 * Grabbing the boomerang clears the combo and disables them all. The ring spins through the
 * auto-rotate root parented to the player. The serialized boomerangs list limits how many can be
 * shown.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 1591

public class SpecimenSkill05 : Skill
{
    [SerializeField] private CFX_AutoRotate rotationRoot;
    [SerializeField] private List<DamageSource> boomerangs;

    private int damagePerc;
    private int deflectsNeeded;
    private float radius;
    private int rotationSpeed;
    private float size;
    private int activeBoomerangs;
    private int currentCombo;


    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        deflectsNeeded = (int)skillData.variables[1];
        radius = skillData.variables[2];
        rotationSpeed = (int)skillData.variables[3];
        size = skillData.variables[4];

        // Sets the spin speed around the vertical axis only.
        rotationRoot.rotation = new Vector3(0f, rotationSpeed, 0f);
        rotationRoot.transform.parent = player.transform;
        rotationRoot.transform.localPosition = Vector3.zero + Vector3.up;

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnGrabBoomerang>(OnGrabBoomerang);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnGrabBoomerang>(OnGrabBoomerang);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Boomerang)
        {
            currentCombo++;

            // Example: with deflectsNeeded 4, the 4th parry adds the first boomerang, the 8th the
            // second and the 12th the third.
            if (currentCombo >= deflectsNeeded * (activeBoomerangs + 1))
            {
                activeBoomerangs++;
                CreateRotatingBoomerang();
            }
        }
    }

    private void OnGrabBoomerang(OnGrabBoomerang eventData)
    {
        ClearBoomerangs();
    }

    private void ClearBoomerangs()
    {
        currentCombo = 0;
        activeBoomerangs = 0;

        foreach (var boo in boomerangs)
            boo.Disable();
    }

    private void CreateRotatingBoomerang()
    {
        // Nothing is repositioned when more are requested than the list holds.
        if (activeBoomerangs > boomerangs.Count)
            return;

        // Example: 3 active boomerangs get 120 degrees each, placed at 0, 120 and 240.
        var angle = 360f / activeBoomerangs;

        for (int i = 0; i < activeBoomerangs; ++i)
        {
            var offset = Quaternion.AngleAxis(angle * i, Vector3.up) * rotationRoot.transform.forward * radius;
            // Zeroing y keeps the ring flat at the root's height.
            offset.y = 0f;

            boomerangs[i].gameObject.SetActive(true);
            boomerangs[i].SetSize(size);
            boomerangs[i].transform.localPosition = offset;
            // Damage is reapplied to every active boomerang on each rebuild. Example: 40 attack at
            // 50 percent gives 20.
            boomerangs[i].SetDamage(damagePerc * player.GetBaseAttackDamage() * 0.01f, MutationFamily.Damage);
        }
    }
}
