/*
 * When an enemy that is not a minion dies, rolls currChance out of 100 to spawn a pooled absorbing
 * area above its position. The area lasts duration seconds and destroys any enemy-sourced
 * projectile that touches its deflector trigger. Size and lifetime are set once on the instance in
 * Start; only the spawn chance scales with tier.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill53 : Skill
{
    private float duration;
    private float size;
    private int initChance;
    private int chanceInc;

    [SerializeField] private GameObject absorbDS;
    private int waveId;

    private int currChance;

    private void Start()
    {
        duration = skillData.variables[0];
        size = skillData.variables[1];
        initChance = (int)skillData.variables[2];
        chanceInc = (int)skillData.variables[3];

        DamageSource wave = Instantiate(absorbDS, playerRoot).GetComponent<AreaBehaviour>();
        wave.SetSize(size);
        wave.SetLifeTime(duration);
        waveId = poolManager.AddDamageSource(wave.gameObject, 3, true);

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Minion deaths never spawn an area.
        if (eventData.Enemy.IsMinion()) return;
        if (UnityEngine.Random.Range(0, 100) < currChance)
        {
            DamageSource wave = poolManager.GetDamageSource(waveId);
            wave.gameObject.SetActive(true);
            // The area is raised 1.5 units above the enemy's position.
            wave.SetPosition(eventData.Enemy.GetPosition() + Vector3.up * 1.5f);
        }
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        if (eventData.DamageSource.GetSource() == Source.Enemy)
        {
            // Every pooled area is checked, because the projectile may have touched any of them.
            var pulsationWaves = poolManager.GetAllDamageSources(waveId);
            foreach (AreaBehaviour wave in pulsationWaves)
            {
                if (wave.GetDeflectorTrigger() == eventData.DeflectorCollider)
                {
                    ((ProjectileBehaviour)eventData.DamageSource).Destroy();
                    // Returning after the first match means the projectile is destroyed only once.
                    return;
                }
            }
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 uses initChance; each later tier adds one chanceInc.
        currChance = initChance + ((skillObject.tier - 1) * chanceInc);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(waveId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
