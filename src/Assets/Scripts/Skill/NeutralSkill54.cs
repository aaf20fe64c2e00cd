/*
 * Keeps a damaging aura on the player that widens with each deflect that lands at least one parry,
 * up to comboCap steps. The aura shrinks back after currDuration seconds without such a deflect.
 * Each step adds deflectSizeInc percent of the base to the horizontal size while the height stays
 * at size. Damage comes from the player's base deflect damage. The aura's audio volume follows the
 * combo, from silent at zero steps to MaxVolume at the cap.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill54 : Skill
{
    private int damagePerc;
    private float tickTime;
    private float size;
    private float deflectSizeInc;
    private float duration;
    private int comboCap;
    private int damagePercInc;
    private float durationInc;

    [SerializeField] private GameObject auraDS;
    private AreaBehaviour area;

    private int currDamagePerc;
    private float currDuration;

    /// <summary>
    /// Lets only the first parry of each deflect count toward the combo.
    /// </summary>
    private bool alreadyDeflected;
    private int counter;

    private AudioSource audioSource;
    private const float MaxVolume = .8f;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        tickTime = skillData.variables[1];
        size = skillData.variables[2];
        deflectSizeInc = skillData.variables[3];
        duration = skillData.variables[4];
        comboCap = (int)skillData.variables[5];
        damagePercInc = (int)skillData.variables[6];
        durationInc = skillData.variables[7];

        area = Instantiate(auraDS, player.GetParticlesRoot()).GetComponent<AreaBehaviour>();
        area.SetSize(size);
        area.SetTickTime(tickTime);
        area.gameObject.SetActive(true);
        audioSource = area.GetComponent<AudioSource>();
        // counter is 0 here, so the aura starts silent.
        audioSource.volume = counter / (float)comboCap * MaxVolume;

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected = false;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (!alreadyDeflected)
        {
            alreadyDeflected = true;
            if (counter < comboCap)
            {
                counter++;
                // With size 4, deflectSizeInc 25 and counter 2: 4 + 4 * 25 * 2 * 0.01 = 6.
                var sizeDeflect = size + (size * deflectSizeInc * counter * .01f);
                area.SetSize(new Vector3(sizeDeflect, size, sizeDeflect));
                area.SetDamage(player.GetBaseDeflectDamage() * currDamagePerc * .01f, MutationFamily.Deflect);
                area.ChangeEffect(skillObject.alteredState);
                // The float cast avoids integer division: counter 2 with comboCap 4 gives 2 / 4 *
                // 0.8 = 0.4.
                audioSource.volume = counter / (float)comboCap * MaxVolume;
            }
            // Cancelling first restarts the timer on every counted deflect, including at the cap,
            // so the aura resets only after currDuration passes with no new one.
            CancelInvoke();
            Invoke("ResetAuraSize", currDuration);
        }
    }

    private void ResetAuraSize()
    {
        // The aura returns to its uniform base size, and the combo restarts from zero.
        area.SetSize(size);
        counter = 0;
        audioSource.volume = counter / (float)comboCap * MaxVolume;
    }

    public override void UpdateSkillStackValues()
    {
        currDamagePerc = damagePerc + ((skillObject.tier - 1) * damagePercInc);
        // Damage and the reset delay both add one increment per tier above 1.
        currDuration = duration + ((skillObject.tier - 1) * durationInc);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        Destroy(area.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
