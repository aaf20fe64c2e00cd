/*
 * Discs charge over time up to cap, one every currTime seconds. A parry fires one piercing disc
 * per charge, each at a different enemy within 25 units. It then clears the charges and restarts
 * the timer. Child objects of discFeedbackRoot show the charge count, and UpdateChargedDisc has to
 * run after every change to chargedDiscs.
 */
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill67 : Skill
{
    private int damagePerc;
    private float time;
    private float timeReduction;
    private int cap;
    
    private int discId;
    private int chargedDiscs;
    private float timer;

    private float currTime;

    [SerializeField]
    private GameObject deflectDiscDS;
    [SerializeField]
    private GameObject discFeedbackRootPrefab;

    private GameObject discFeedbackRoot;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        time = skillData.variables[1];
        timeReduction = skillData.variables[2];
        cap = (int)skillData.variables[3];

        // Until the first tier update, the base time is used.
        currTime = time;

        DamageSource damageSource = Instantiate(deflectDiscDS, playerRoot).GetComponent<DamageSource>();
        damageSource.SetSize(1.4f);
        // The pool count here is cap, the largest number of discs one parry can fire.
        discId = poolManager.AddDamageSource(damageSource.gameObject, cap, true);

        discFeedbackRoot = Instantiate(discFeedbackRootPrefab, player.transform);
        discFeedbackRoot.transform.localPosition = new Vector3(0, 1, 0);

        // Charges start at 0, so all indicators begin hidden.
        UpdateChargedDisc();

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void Update()
    {
        // The timer resets to 0 even when charges are at cap, so time is not banked while full.
        if ((timer += Time.deltaTime) >= currTime)
        {
            if (chargedDiscs < cap)
            {
                chargedDiscs++;
                UpdateChargedDisc();
            }

            timer = 0;
        }
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        var closeEnemies = FindCloseEnemies(player.GetPosition(), 25);

        // With 3 charges and 1 enemy, 1 disc fires, and the other 2 charges are still lost below.
        for (int i = 0; i < chargedDiscs && i < closeEnemies.Count; i++)
        {
            ProjectileBehaviour pb = (ProjectileBehaviour)poolManager.GetDamageSource(discId);
            pb.gameObject.SetActive(true);
            pb.SetInitialPierce(true);

            // Each disc aims at the part of the enemy's hitbox closest to the player.
            Vector3 direction = closeEnemies[i].GetClosestHitbox(player.GetPosition()).transform.position - player.GetPosition();
            pb.Shoot(player.GetFirePoint().position, direction, player.GetCurrentDeflectBulletSpeed() * 0.5f, player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect, true);
            pb.ChangeEffect(skillObject.alteredState);
        }

        timer = 0f;
        chargedDiscs = 0;
        UpdateChargedDisc();
    }

    private void UpdateChargedDisc()
    {
        for (int i = 0; i < cap; i++)
        {
            // This requires the feedback prefab to have at least cap children; the first
            // chargedDiscs of them are shown.
            discFeedbackRoot.transform.GetChild(i).gameObject.SetActive(i < chargedDiscs);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // time 10, timeReduction 1.5 and tier 3 give 7 s. At 0 or below, a charge is added every
        // frame until cap.
        currTime = time - (skillObject.tier - 1) * timeReduction;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        poolManager.RemoveDamageSource(discId);
        Destroy(discFeedbackRoot);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
