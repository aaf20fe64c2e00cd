/*
 * Event carrying the enemy affected when poison spreads.
 */
using Dorradex.Managers;

public class OnPoisonSpread : Event
{
    public EnemyBehaviour EnemyAffected;

    public OnPoisonSpread(EnemyBehaviour enemyAffected)
    {
        EnemyAffected = enemyAffected;
    }
}
