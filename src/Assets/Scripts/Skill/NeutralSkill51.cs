/*
 * When one of the player's main weapons hits an enemy within maxDist, rolls currChance out of 100
 * to spawn a pooled radial slash centred just above the player. After a successful spawn,
 * canSpawnArea blocks further slashes for ResetTime seconds, whichever enemy is hit.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

public class NeutralSkill51 : Skill
{
    private int damagePerc;
    private float size;
    private float maxDist;
    private int chance;
    private int chanceInc;
    
    private int areaId;
    private bool canSpawnArea = true;

    [SerializeField] private GameObject radialSlashDS;
    private float currChance;

    private const float ResetTime = 1f;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];
        maxDist = skillData.variables[2];
        chance = (int)skillData.variables[3];
        chanceInc = (int)skillData.variables[4];

        DamageSource area = Instantiate(radialSlashDS, playerRoot).GetComponent<AreaBehaviour>();
        // Size is set only here; OnEnemyHit never changes it.
        area.SetSize(size);
        areaId = poolManager.AddDamageSource(area.gameObject, 3, true);

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Hits from any other damage source, or during the cooldown, are ignored.
        if (!player.GetMainWeapons().Contains(eventData.DamageSource) || !canSpawnArea) return;

        // The integer roll is compared with the float chance, so 30 passes for rolls 0 to 29.
        if (eventData.Enemy.GetClosestDistanceToEnemy(player.GetPosition()) <= maxDist && Random.Range(0, 100) < currChance)
        {
            // The flag is cleared before the delay starts, so a second hit in the same frame
            // cannot spawn another slash.
            canSpawnArea = false;
            StartCoroutine(ResetCanSpawnArea());

            DamageSource area = poolManager.GetDamageSource(areaId);
            area.gameObject.SetActive(true);
            area.SetPosition(player.GetPosition() + Vector3.up);
            area.SetDamage(player.GetBaseAttackDamage() * damagePerc * .01f, MutationFamily.Damage);
            area.ChangeEffect(skillObject.alteredState);
        }
    }

    private IEnumerator ResetCanSpawnArea()
    {
        yield return new WaitForSeconds(ResetTime);
        canSpawnArea = true;
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 uses the base chance; each later tier adds one chanceInc.
        currChance = chance + ((skillObject.tier - 1) * chanceInc);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(areaId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
