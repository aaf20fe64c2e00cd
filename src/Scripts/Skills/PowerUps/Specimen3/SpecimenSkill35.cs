/*
 * Spawns a pooled explosion on each enemy hit by a spark orb in the Going state. Start sizes the
 * explosion template and pools six copies, and the id used to fetch them is read from the template
 * after pooling.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill35 : Skill
{
    [SerializeField] private GameObject explosionDS;

    private Spark spark;
    private int damagePerc;
    private float size;
    private int explosionId;
    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];

        spark = (Spark)player;

        GameObject inst = Instantiate(explosionDS, playerRoot);
        DamageSource ds = inst.GetComponent<DamageSource>();
        ds.SetSize(size);
        poolManager.AddDamageSource(ds.gameObject, 6, false);
        explosionId = ds.GetId();

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // The type check comes first and && short-circuits, so the cast to OrbBehaviour only runs
        // for orb damage.
        if(eventData.DamageSource.GetDamageType() == DamageType.Orb
        && ((OrbBehaviour)eventData.DamageSource).GetState() == SparkOrbState.Going)
        {
            AreaBehaviour ds = (AreaBehaviour)poolManager.GetDamageSource(explosionId);
            ds.SetDamage(damagePerc * player.GetBaseDeflectDamage() * 0.01f, MutationFamily.Deflect);
            ds.gameObject.SetActive(true);
            // The explosion sits half a unit above the enemy, since the two-argument Vector3
            // leaves z at 0; damage is e.g. 60 percent of base deflect damage 25, giving 15.
            ds.SetPosition(eventData.Enemy.GetPosition() + new Vector3(0, 0.5f));
        }
    }
}
