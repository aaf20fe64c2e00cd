/*
 * Event carrying the damage source of a volatile explosion.
 */
using Dorradex.Managers;

public class OnVolatileExplode : Event
{
    public DamageSource DamageSource;

    public OnVolatileExplode(DamageSource damageSource)
    {
        DamageSource = damageSource;
    }
}
