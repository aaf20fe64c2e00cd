/*
 * Event for a player attack that carries its damage source; the class is named OnPlayerAttack even
 * though the file is named OnPlayerShoot.
 */
using Dorradex.Managers;

public class OnPlayerAttack : Event
{
    public DamageSource DamageSource;

    public OnPlayerAttack(DamageSource damageSource)
    {
        DamageSource = damageSource;
    }
}
