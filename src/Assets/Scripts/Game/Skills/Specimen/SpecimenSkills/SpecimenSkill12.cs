/*
 * When the Slasher uses rage through its radial slash while at maximum rage, spawns a pooled wave
 * at the slash's position. The wave deals a percentage of base deflect damage. Other rage uses,
 * and uses below maximum rage, do nothing.
 */
using Dorradex.Managers;
using UnityEngine;

#pragma warning disable 1591

public class SpecimenSkill12 : Skill
{
    [SerializeField] private GameObject deflectWaveDS;

    private int damagePerc;
    private float size;

    private Slasher slasher;
    private int waveId;


    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];

        slasher = (Slasher)player;

        var ds = Instantiate(deflectWaveDS, playerRoot).GetComponent<DamageSource>();
        waveId = poolManager.AddDamageSource(ds.gameObject, 2);

        eventManager.Subscribe<OnSlasherUseRage>(OnSlasherUseRage);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnSlasherUseRage>(OnSlasherUseRage);
    }

    private void OnSlasherUseRage(OnSlasherUseRage eventData)
    {
        // Both conditions must hold, and rage must exactly equal the maximum.
        if (eventData.DamageSource == slasher.GetRadialSlash() && eventData.CurrRage == slasher.GetMaxRage())
        {
            var ds = poolManager.GetDamageSource(waveId);
            ds.gameObject.SetActive(true);
            ds.SetPosition(eventData.DamageSource.GetPosition());
            // Example: 50 deflect damage at 60 percent gives 30.
            ds.SetDamage(player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect);
            ds.SetSize(size);
        }
    }
}
