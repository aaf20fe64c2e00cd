/*
 * Event carrying the damage source of a Slasher rage use and the rage value at that moment.
 */
using Dorradex.Managers;

public class OnSlasherUseRage : Event
{
    public DamageSource DamageSource;
    public float CurrRage;

    public OnSlasherUseRage(DamageSource damageSource, float currRage)
    {
        DamageSource = damageSource;
        CurrRage = currRage;
    }
}
