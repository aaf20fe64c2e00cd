/*
 * Corrupted skill that raises weapon and deflect damage while the player stands close to the
 * active corrupted eye. Start reads the two percentages and the range, then parents a particle
 * ring to the eye. The ring is lifted one unit and scaled by minDistance to show the range.
 * FixedUpdate switches the bonus on and off.
 */
using UnityEngine;

public class SpecimenSkill50 : Skill
{
    int crystalsDmgIncPerc;
    int waveDmgIncPerc;
    float minDistance;


    [SerializeField] ParticleSystem eyeCirclePSPrefab;
    ParticleSystem eyeCirclePS;

    /// <summary>
    /// Records whether the bonus is applied, so FixedUpdate does not stack it every physics step
    /// and each increase is undone exactly once.
    /// </summary>
    bool statsIncreased = false;
    Corrupted corrupted;

    void Start()
    {
        crystalsDmgIncPerc = (int)skillData.variables[0];
        waveDmgIncPerc = (int)skillData.variables[1];
        minDistance = skillData.variables[2];
        corrupted = (Corrupted)player;
        eyeCirclePS = Instantiate(eyeCirclePSPrefab,corrupted.GetCorruptedEye().transform);
        eyeCirclePS.transform.localPosition = Vector3.up;
        eyeCirclePS.transform.localScale = Vector3.one * minDistance;
    }

    private void FixedUpdate()
    {
        // Measured in 3D from the player to the eye's transform, so height difference counts too.
        float distance = (corrupted.GetPosition() - corrupted.GetCorruptedEye().transform.position).magnitude;
        // A distance exactly equal to minDistance grants no bonus, and the removal check uses >=
        // so the two conditions never overlap.
        if (!statsIncreased && distance<minDistance && corrupted.GetCorruptedEye().gameObject.activeSelf)
        {
            statsIncreased = true;
            corrupted.IncreaseWeaponDamage(crystalsDmgIncPerc);
            corrupted.IncreaseDeflectDamage(waveDmgIncPerc);
        }

        if (statsIncreased)
        {
            // Also removes the bonus when the eye is deactivated. With range 5 and distance 3 the
            // bonus is applied; if the eye is disabled on the next step, the negated percentages
            // take it back.
            if (distance>=minDistance || !corrupted.GetCorruptedEye().gameObject.activeSelf)
            {
                statsIncreased = false;
                corrupted.IncreaseWeaponDamage(-crystalsDmgIncPerc);
                corrupted.IncreaseDeflectDamage(-waveDmgIncPerc);
            }
        }
    }

}
