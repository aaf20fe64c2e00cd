/*
 * Event reporting damage the player received, with the player, the damage source and the amount as
 * a float.
 */
using Dorradex.Managers;
public class OnPlayerDamageReceived : Event
{
    public PlayerBehaviour Player;
    public DamageSource DamageSource;
    public float DamageReceived;

    public OnPlayerDamageReceived(PlayerBehaviour player, DamageSource damageSource, float damageReceived)
    {
        Player = player;
        DamageSource = damageSource;
        DamageReceived = damageReceived;
    }
}
