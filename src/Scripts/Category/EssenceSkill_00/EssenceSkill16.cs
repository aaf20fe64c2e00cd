/*
 * Drops a spinning sword area a set distance ahead of the player toward its target, dealing tick
 * damage based on attack damage. While the sword is active, a physics step pulls nearby enemies
 * toward it. The sword and the suck effect are created under the player root at start, and the
 * sword stays inactive until use. After the base duration, StopSuck stops the effect and disables
 * the sword. StopEssence also cancels that timer. Damage percentage and pull radius scale with
 * tier.
 */
using UnityEngine;

public class EssenceSkill16 : Skill
{
    int damagePerc;
    float tickTime;
    float force;
    float duration;
    float sizeCenter;
    float sizeSuck;
    float distance;
    int damagePercInc;
    float suckSizeInc;

    int currDamagePerc;
    float currSuckSize;

    AreaBehaviour spinningSword;

    [SerializeField]
    GameObject spinningSwordDS;
    [SerializeField]
    GameObject suckFX;

    ParticleSystem ps;

    void Start()
    {
        //initialization of values, skillactive and skillpassive (we have the index in skillObj)
        damagePerc = (int)skillData.variables[0];
        tickTime = skillData.variables[1];
        force = skillData.variables[2];
        duration = skillData.variables[3];
        sizeCenter = skillData.variables[4];
        sizeSuck = skillData.variables[5];
        distance = skillData.variables[6];
        damagePercInc = (int)skillData.variables[7];
        suckSizeInc = skillData.variables[8];

        spinningSword = Instantiate(spinningSwordDS, playerRoot).GetComponent<AreaBehaviour>();
        spinningSword.SetTickTime(tickTime);
        spinningSword.SetSize(sizeCenter);
        spinningSword.gameObject.SetActive(false);

        ps = Instantiate(suckFX, playerRoot).GetComponent<ParticleSystem>();
    }

    private void FixedUpdate()
    {
        if (spinningSword.gameObject.activeSelf)
        {
            //get close enemies
            var enemies = FindCloseEnemies(player.GetPosition(), 50);

            for (int i = 0; i < enemies.Count; i++)
            {
                // Bosses, minibosses and enemies that cannot move are left in place.
                if (!enemies[i].IsBoss() && !enemies[i].IsMiniboss() && enemies[i].CanMove())
                {
                    if((enemies[i].GetPosition() - spinningSword.GetPosition()).magnitude <= currSuckSize)
                    {
                        // Inside FixedUpdate, Time.deltaTime is the fixed step. With force 5 and a
                        // 0.02 step, an enemy closes 10 percent of its gap to the sword each step.
                        enemies[i].transform.position = Vector3.Lerp(enemies[i].transform.position, spinningSword.GetPosition(), Time.deltaTime*force); 
                    }
                }
            }
        }
    }


    protected override void UseEssence()
    {
        base.UseEssence();

        spinningSword.gameObject.SetActive(true);
        Vector3 pos = player.GetPosition();
        pos.y = 0.5f;

        Vector3 dir = player.GetTarget() - player.GetPosition();
        // The sword is pushed distance units along the flat direction to the target, at a fixed
        // height of 0.5.
        pos += dir.normalized * distance;

        spinningSword.SetPosition(pos);
        spinningSword.SetDamage(player.GetBaseAttackDamage() * currDamagePerc * 0.01f, MutationFamily.Damage);

        ps.transform.position = pos;
        // The effect is scaled to the pull radius so it matches the area where enemies are pulled.
        ps.gameObject.transform.localScale = Vector3.one * currSuckSize;
        ps.Play();

        Invoke("StopSuck", duration);
    }

    void StopSuck()
    {
        ps.Stop();
        spinningSword.Disable();
    }

    public override void UpdateSkillStackValues()
    {
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
        // Tier 1 uses the base damage percentage and pull size, and each further tier adds its
        // increment to both.
        currSuckSize = sizeSuck + (skillObject.tier - 1) * suckSizeInc;
    }

    protected override void StopEssence()
    {
        base.StopEssence();

        CancelInvoke();

        StopSuck();
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        StopEssence();

        Destroy(ps.gameObject);
        Destroy(spinningSword.gameObject);
    }
}
