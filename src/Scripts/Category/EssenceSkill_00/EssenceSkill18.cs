/*
 * Calls down lightning on random enemies near the player in tier-scaled waves from a coroutine. A
 * pool of numLightnings strikes sized to lightningRadius is built at start. Each wave shuffles the
 * enemies within maxRadiusSpawn and strikes up to numLightnings of them with a sound, spaced in
 * time. StopEssence stops the coroutine, and removal also clears the pool.
 */
using System.Collections;
using UnityEngine;

public class EssenceSkill18 : Skill
{
    int damagePerc;
    float timeBtwLightnings;
    int numLightnings;
    float lightningRadius;
    float maxRadiusSpawn;
    int numWaves;
    float timeBtwWaves;
    int numWavesInc;

    int currNumWaves;

    int lightningId;

    [SerializeField]
    GameObject lightningStrikeDS;

    [SerializeField]
    AudioEntity audioEntity;

    void Start()
    {
        //initialization of values, skillactive and skillpassive (we have the index in skillObj)
        damagePerc = (int)skillData.variables[0];
        timeBtwLightnings = skillData.variables[1];
        numLightnings = (int)skillData.variables[2];
        lightningRadius = skillData.variables[3];
        maxRadiusSpawn = skillData.variables[4];
        numWaves = (int)skillData.variables[5];
        timeBtwWaves = skillData.variables[6];
        numWavesInc = (int)skillData.variables[7];

        var lightning = Instantiate(lightningStrikeDS, playerRoot).GetComponent<DamageSource>();
        lightning.SetSize(lightningRadius);
        poolManager.AddDamageSource(lightning.gameObject, numLightnings, true);
        lightningId = lightning.GetId();
    }


    protected override void UseEssence()
    {
        base.UseEssence();

        StartCoroutine(ReleaseLightnings());
    }

    IEnumerator ReleaseLightnings()
    {
        for (int i = 0; i < currNumWaves; i++)
        {
            //get close enemies
            var enemies = FindCloseEnemies(player.GetPosition(), maxRadiusSpawn);
            enemies.Shuffle<EnemyBehaviour>();
            for (int j = 0; j < numLightnings; j++)
            {
                // Slots past the enemy count or on dead enemies are skipped without waiting. For
                // example, 3 live enemies and 5 lightnings give 3 strikes.
                if (j < enemies.Count && enemies[j].GetCurrentHealth() > 0)
                {
                    var d = poolManager.GetDamageSource(lightningId);
                    d.gameObject.SetActive(true);
                    // Damage is the base deflect damage scaled by damagePerc percent.
                    d.SetDamage(player.GetBaseDeflectDamage() * damagePerc *0.01f, MutationFamily.Deflect);
                    d.SetPosition(enemies[j].GetPosition());

                    //lightning strike audio
                    audioEntity.Play("lightningStrike", d.GetPosition());

                    yield return new WaitForSeconds(timeBtwLightnings);
                }
            }

            yield return new WaitForSeconds(timeBtwWaves);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 runs numWaves waves, and each further tier adds numWavesInc.
        currNumWaves = numWaves + (skillObject.tier - 1) * numWavesInc;
    }

    protected override void StopEssence()
    {
        base.StopEssence();

        // Stops every coroutine on this component, ending any remaining waves.
        StopAllCoroutines();
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        StopEssence();

        poolManager.RemoveDamageSource(lightningId);
    }
}
