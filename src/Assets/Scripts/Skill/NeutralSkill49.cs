/*
 * Gives the player spike armor that follows them and deals damage only while they dash. The skill
 * also removes contact damage and lengthens the dash by a percentage. Damage is set from the
 * player's base max health when a dash starts and cleared to zero when it finishes. The dash bonus
 * is stored as an absolute distance, so RemoveAnyActiveRef can subtract exactly what Start added
 * and also restore contact damage.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill49 : Skill
{
    private int damagePerc;
    private float size;
    private int dashIncPerc;
    private int damagePercInc;

    private AreaBehaviour spikes;
    [SerializeField] private GameObject spikesArmorDS;

    private int currDamagePerc;
    private float dashDistanceInc;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];
        dashIncPerc = (int)skillData.variables[2];
        damagePercInc = (int)skillData.variables[3];

        spikes = Instantiate(spikesArmorDS, player.GetParticlesRoot()).GetComponent<AreaBehaviour>();
        spikes.SetSize(size);
        spikes.gameObject.SetActive(true);

        // The matching -100 in RemoveAnyActiveRef undoes this.
        player.ReduceContactDamage(100);
        float ogDistance = player.GetDashStats().distance;
        // A distance of 5 with a 20 percent bonus adds 5 * 20 * 0.01 = 1, for a dash of 6.
        dashDistanceInc = ogDistance * dashIncPerc * .01f;
        player.SetDashDistance(ogDistance + dashDistanceInc);

        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
    }

    private void LateUpdate()
    {
        // LateUpdate runs after the frame's Update calls, so the spikes sit on the player's
        // position for that frame.
        if (spikes.gameObject.activeSelf)
        {
            spikes.SetPosition(player.GetParticlesRoot().position);
        }
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        // Damage scales with max health, not attack: 200 max health at 10 percent gives 20.
        spikes.SetDamage(player.GetBaseMaxHealth() * currDamagePerc * .01f, MutationFamily.Support);
        spikes.ChangeEffect(skillObject.alteredState);
    }

    private void OnPlayerDashFinished(OnPlayerDashFinished eventData)
    {
        // Zero damage between dashes keeps the always-active spikes harmless.
        spikes.SetDamage(0);
    }

    public override void UpdateSkillStackValues()
    {
        currDamagePerc = damagePerc + ((skillObject.tier - 1) * damagePercInc);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        Destroy(spikes.gameObject);
        player.ReduceContactDamage(-100);
        player.SetDashDistance(player.GetDashStats().distance - dashDistanceInc);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Unsubscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
    }
}
