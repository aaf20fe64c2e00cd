/*
 * Corrupted skill that lowers crystal damage in exchange for a delayed wave where the player's and
 * the eye's aims cross. Start lowers weapon damage once by crystalsDmgRedPerc, registers a wave
 * prefab copy and subscribes to OnPlayerAttack. On each attack with the eye active, the handler
 * flattens player, eye and target to y = 1 and intersects the player-to-target and eye-to-target
 * lines. If the crossing lies within the crystal distance, a coroutine places the wave there after
 * a distance-based delay.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

public class SpecimenSkill54 : Skill
{
    int crystalsDmgRedPerc;
    int damagePerc;
    float size;

    Corrupted corrupted;

    int waveId;
    [SerializeField] GameObject waveDS;

    void Start()
    {
        crystalsDmgRedPerc = (int)skillData.variables[0];
        damagePerc = (int)skillData.variables[1];
        size = skillData.variables[2];

        DamageSource waveScript = Instantiate(waveDS, playerRoot).GetComponent<DamageSource>();
        waveId = poolManager.AddDamageSource(waveScript.gameObject, 2, true);

        corrupted = (Corrupted)player;

        // The reduction reuses IncreaseWeaponDamage with a negated percentage.
        corrupted.IncreaseWeaponDamage(-crystalsDmgRedPerc);

        eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        if (!corrupted.GetCorruptedEye().gameObject.activeSelf)
        {
            return;
        }

        Vector3 playerPosition = corrupted.transform.position;
        // Giving all three points y = 1 puts both lines in one plane, so the planarFactor test in
        // LineLineIntersection passes.
        playerPosition.y = 1;
        Vector3 eyePosition = corrupted.GetCorruptedEye().transform.position;
        eyePosition.y = 1;
        Vector3 target = corrupted.GetTarget();
        target.y = 1;


        Vector3 distance1 = target - playerPosition;
        Vector3 distance2 = target - eyePosition;

        // Both lines pass through the target, so when they are not parallel the crossing is the
        // flattened target itself. With player (0,1,0), eye (4,1,0) and target (0,1,10), s comes
        // out as 1 and the crossing is (0,1,10), at distance 10. If the eye lies on the
        // player-to-target line, or the target equals the player, the check fails and no wave is
        // spawned.
        if (LineLineIntersection(out Vector3 intersection, playerPosition, distance1, eyePosition, distance2))
        {
            float dist = Vector3.Distance(playerPosition, intersection);
            if (dist <= corrupted.GetCrystalDistance())
            {
                // The delay grows by 0.02 s per unit, so a crossing 10 units away releases after
                // 0.2 s.
                StartCoroutine(ReleaseCrystal(0.02f * dist,intersection));
            }
        }
    }

    private IEnumerator ReleaseCrystal(float delay, Vector3 location)
    {
        yield return new WaitForSeconds(delay);

        DamageSource wave = poolManager.GetDamageSource(waveId);
        wave.gameObject.SetActive(true);
        // Lowered to ground level before placing; the y = 1 height was only used for the
        // intersection.
        location.y = 0f;
        wave.SetPosition(location);
        wave.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
        wave.SetSize(size);
    }

    /// <summary>
    /// Intersects two infinite lines given by a point and a direction. planarFactor is near zero
    /// when the lines share a plane, and the cross product of the directions is nonzero when they
    /// are not parallel. s, a ratio of cross products, is the parameter along the first line. On
    /// failure the out value is Vector3.zero.
    /// </summary>
    public static bool LineLineIntersection(out Vector3 intersection, Vector3 linePoint1,
    Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {
        Vector3 lineVec3 = linePoint2 - linePoint1;
        Vector3 crossVec1and2 = Vector3.Cross(lineVec1, lineVec2);
        Vector3 crossVec3and2 = Vector3.Cross(lineVec3, lineVec2);

        float planarFactor = Vector3.Dot(lineVec3, crossVec1and2);

        //is coplanar, and not parrallel
        if (Mathf.Abs(planarFactor) < 0.0001f && crossVec1and2.sqrMagnitude > 0.0001f)
        {
            float s = Vector3.Dot(crossVec3and2, crossVec1and2) / crossVec1and2.sqrMagnitude;
            intersection = linePoint1 + (lineVec1 * s);
            return true;
        }
        else
        {
            intersection = Vector3.zero;
            return false;
        }
    }

}
