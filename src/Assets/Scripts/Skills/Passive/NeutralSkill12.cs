/*
 * Keeps four directional mark effects, marksFX indexes 0 to 3, positioned on the player. While the
 * skill runs, LateUpdate shows a random hidden mark every markDuration seconds, and each shown
 * mark hides itself after that same delay. When the player deflects, the aim quadrant picks one
 * mark. If that mark is showing, it is consumed and a pooled cone fires from the fire point toward
 * that quadrant. activableMarks holds the marks free to be shown: SpawnMark takes one out,
 * DisableMark puts it back, and both UseMark and DisableMark check activeSelf first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill12 : Skill
{
    //External variables
    private float markDuration;
    private float coneDamagePerc;
    private float coneSize;
    private float coneSizeInc;

    private float currConeSize;
    private float timer;

    /// <summary>
    /// Marks currently hidden and available to SpawnMark; filled from marksFX in Start.
    /// </summary>
    private List<ParticleSystem> activableMarks;
    private int coneId;
    private bool spawnMarks;

    [SerializeField]
    private GameObject coneBurstDS;
    [SerializeField]
    private GameObject marks;
    [SerializeField]
    private ParticleSystem[] marksFX;

    #region Base Methods
    /* *** Base Methods *** */

    private void Start()
    {
        markDuration = skillData.variables[0];
        // Cast to int, so any fractional part is dropped before it is stored as a float.
        coneDamagePerc = (int)skillData.variables[1];
        coneSize = skillData.variables[2];
        coneSizeInc = skillData.variables[3];

        DamageSource tempDS;

        tempDS = Instantiate(coneBurstDS, playerRoot).GetComponent<DamageSource>();
        coneId = poolManager.AddDamageSource(tempDS.gameObject, 2, true);

        activableMarks = new List<ParticleSystem>();
        // The list is a separate copy, so removing from it never shifts the fixed marksFX indexes
        // that UseMark turns into cone angles.
        for (int i = 0; i < marksFX.Length; i++)
        {
            activableMarks.Add(marksFX[i]);
        }

        //Subscribe Events
        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);

        StartSkill();
    }

    private void LateUpdate()
    {
        // Marks follow the player's particle root every frame, whether or not spawning is on.
        marks.transform.position = player.GetParticlesRoot().position;

        if (spawnMarks == true)
        {
            timer += Time.deltaTime;

            // The timer only advances while spawnMarks is set, and resetting it to 0 discards the
            // overshoot, so each interval runs slightly past markDuration.
            if(timer > markDuration)
            {
                SpawnMark();
                timer = 0f;
            }
        }
    }
    #endregion Base Methods

    #region Private Methods
    /* *** Private Methods *** */

    //Spawn Mark
    private void SpawnMark()
    {
        if (activableMarks.Count <= 0) { return; }

        // The integer Random.Range excludes its upper bound, so id is always a valid index into
        // activableMarks.
        int id = Random.Range(0, activableMarks.Count);

        activableMarks[id].gameObject.SetActive(true);
        activableMarks[id].Play();

        // The fixed marksFX index is looked up before the list entry is removed, because the timer
        // and UseMark both work by that index, not the list position.
        int markId = System.Array.IndexOf(marksFX, activableMarks[id]);
        activableMarks.Remove(activableMarks[id]);

        // The mark hides after markDuration unless a deflect uses it first, in which case
        // DisableMark's guard turns this later call into a no-op.
        StartCoroutine(DisableMarkDelay(markId, markDuration));
    }

    //Use Specific Mark
    private void UseMark(int id)
    {
        // Deflecting toward a quadrant whose mark is not showing does nothing.
        if (marksFX[id].gameObject.activeSelf == false) { return; }

        DisableMark(id);

        //Deal Damage
        AreaBehaviour area = (AreaBehaviour)poolManager.GetDamageSource(coneId);

        area.gameObject.SetActive(true);
        // Example: base deflect damage 60 with coneDamagePerc 50 gives 60 * 50 * 0.01 = 30.
        area.SetDamage(player.GetBaseDeflectDamage() * coneDamagePerc * 0.01f, MutationFamily.Deflect);
        area.ChangeEffect(skillObject.alteredState);
        area.SetSize(currConeSize);
        area.SetPosition(player.GetFirePoint().position);
        // Cone yaw is 45 + id * 90, so marks 0 to 3 aim at 45, 135, 225 and 315 degrees, the
        // diagonal of each quadrant chosen in OnPlayerDeflect.
        area.LookAt(Quaternion.Euler(new Vector3(0f, 45 + (id * 90), 0f)));
    }

    //Disable Mark Delay
    private IEnumerator DisableMarkDelay(int id, float delay)
    {
        yield return new WaitForSeconds(delay);

        DisableMark(id);
    }

    //Disable Mark
    private void DisableMark(int id)
    {
        // This guard keeps a mark that is already hidden from being added to activableMarks a
        // second time.
        if (marksFX[id].gameObject.activeSelf == false) { return; }

        marksFX[id].Stop();
        marksFX[id].gameObject.SetActive(false);

        activableMarks.Add(marksFX[id]);
    }

    protected override void StartSkill()
    {
        base.StartSkill();

        spawnMarks = true;
    }

    protected override void StopSkill()
    {
        base.StopSkill();

        // The four indexes are written out to match the four quadrants of OnPlayerDeflect, so
        // marksFX must hold at least four marks.
        DisableMark(0);
        DisableMark(1);
        DisableMark(2);
        DisableMark(3);

        spawnMarks = false;
        // With the timer reset, the next StartSkill waits a full interval before the first mark
        // appears.
        timer = 0f;
    }
    #endregion Private Methods

    #region Virtual Methods
    /* *** Virtual Methods *** */

    //On Player Deflect
    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        //Get player pos and target pos
        Vector3 target = player.GetTarget();
        Vector3 playerPos = player.GetPosition();

        //Define target aim
        if (target.x >= playerPos.x)
        {
            if (target.z > playerPos.z)
            {
                UseMark(0);
            }
            else
            {
                UseMark(1);
            }
        }
        else
        {
            if (target.z < playerPos.z)
            {
                UseMark(2);
            }
            else
            {
                UseMark(3);
            }
        }    
    }

    public override void UpdateSkillStackValues()
    {
        // Example: coneSize 3, coneSizeInc 0.5 and tier 3 give 3 + 0.5 * 2 = 4.
        currConeSize = coneSize + coneSizeInc * (skillObject.tier - 1);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        StopSkill();
        poolManager.RemoveDamageSource(coneId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        //Unsubscribe Events
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
    }
    #endregion Virtual Methods
}
