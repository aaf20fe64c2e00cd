/*
 * Event carrying the player that was hit and the damage source, but no damage amount.
 */
using Dorradex.Managers;

public class OnPlayerHit : Event
{
    public PlayerBehaviour Player;
    public DamageSource DamageSource;

    public OnPlayerHit(PlayerBehaviour player, DamageSource damageSource)
    {
        Player = player;
        DamageSource = damageSource;
    }
}
