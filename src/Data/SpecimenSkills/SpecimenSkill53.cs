/*
 * Corrupted skill that replaces the eye's attack with a deflect wave. Start tells the eye to skip
 * its attack, registers a wave prefab copy and adds every pooled wave to the player's main weapons
 * list. Each OnEyeSkipAttack event then spawns a wave 1.2 units above the eye. The wave's damage
 * is passed through the Corrupted player's IncrementEyeDamage before it is applied.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill53 : Skill
{
    int damagePerc;
    float size;

    int waveId;

    Corrupted corrupted;

    [SerializeField] GameObject waveDS;

    void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];

        corrupted = (Corrupted)player;
        corrupted.GetCorruptedEye().SetSkipAttack(true);

        DamageSource waveScript = Instantiate(waveDS, playerRoot).GetComponent<DamageSource>();
        waveId = poolManager.AddDamageSource(waveScript.gameObject, 4, false);

        // Every pooled instance, not just the template, goes into GetMainWeapons.
        foreach(DamageSource item in poolManager.GetAllDamageSources(waveId))
        {
            corrupted.GetMainWeapons().Add(item);
        }
       

        eventManager.Subscribe<OnEyeSkipAttack>(OnEyeSkipAttack);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEyeSkipAttack>(OnEyeSkipAttack);
    }

    private void OnEyeSkipAttack(OnEyeSkipAttack eventData)
    {
        DamageSource wave = poolManager.GetDamageSource(waveId);
        wave.gameObject.SetActive(true);
        wave.SetPosition(eventData.Eye.transform.position + Vector3.up*1.2f);
        // The value dealt is whatever IncrementEyeDamage returns for the computed damage.
        float damage =  corrupted.IncrementEyeDamage(GetEyeWaveDamage());
        wave.SetDamage(damage, MutationFamily.Deflect);
        wave.SetSize(size);
       
    }

    private float GetEyeWaveDamage()
    {
        // At max level the active damage increase adds to the percentage. damagePerc 100 plus an
        // increase of 25 gives 125, so base deflect 40 yields 50 instead of 40.
        int perc = corrupted.IsMaxLevel() ? damagePerc + corrupted.GetActiveDamageInc() : damagePerc;
        return player.GetBaseDeflectDamage() * perc* 0.01f;     
    }
}
