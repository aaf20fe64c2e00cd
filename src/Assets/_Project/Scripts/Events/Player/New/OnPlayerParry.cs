/*
 * Event carrying the damage source involved in a player parry.
 */
using Dorradex.Managers;

public class OnPlayerParry : Event
{
    public DamageSource DamageSource;

    public OnPlayerParry(DamageSource damageSource)
    {
        DamageSource = damageSource;
    }
}
