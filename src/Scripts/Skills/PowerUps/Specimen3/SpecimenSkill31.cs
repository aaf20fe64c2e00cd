/*
 * Spawns a pooled explosion at an orb each time the spark recalls it, after catching the orb.
 * Start sizes the template to the configured range, pools six explosions, takes the id from the
 * template and adds every pooled explosion to the player's main weapons. The damage is a
 * percentage of base deflect damage, raised when the recall leaves the orbit empty.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill31 : Skill
{
    [SerializeField] private GameObject explosionDS;

    private Spark spark;
    private float range;
    private int damagePerc;
    private int explosionId;
    private void Start()
    {
        range = skillData.variables[0];
        damagePerc = (int)skillData.variables[1];

        spark = (Spark)player;

        GameObject inst = Instantiate(explosionDS, playerRoot);
        DamageSource ds = inst.GetComponent<DamageSource>();
        ds.SetSize(range);
        poolManager.AddDamageSource(ds.gameObject, 6, false);
        // The id is read from the template after AddDamageSource and is the id used with
        // GetAllDamageSources and GetDamageSource.
        explosionId = ds.GetId();

        foreach (DamageSource expDs in poolManager.GetAllDamageSources(explosionId))
        {
            player.GetMainWeapons().Add(expDs);
        }

        eventManager.Subscribe<OnSparkRecallOrb>(OnSparkRecallOrb);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnSparkRecallOrb>(OnSparkRecallOrb);
    }

    private void OnSparkRecallOrb(OnSparkRecallOrb eventData)
    {
        eventData.Orb.CatchOrb();
        int totalDamagePerc = damagePerc;
        // Checked after CatchOrb; when the orbit is then empty the spark's recalled-orb extra
        // damage is added, e.g. 100 plus 50 gives 150 percent of base deflect damage.
        if(spark.IsOrbitEmpty()) totalDamagePerc += spark.RecalledOrbExtraDamage;

        AreaBehaviour ds = (AreaBehaviour)poolManager.GetDamageSource(explosionId);
        ds.gameObject.SetActive(true);
        ds.SetPosition(eventData.Orb.GetPosition());
        ds.SetDamage(player.GetBaseDeflectDamage() * totalDamagePerc * 0.01f, MutationFamily.Deflect);
    }
}
