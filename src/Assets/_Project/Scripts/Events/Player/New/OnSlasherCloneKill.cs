/*
 * Event carrying the enemy killed by a Slasher clone.
 */
using Dorradex.Managers;
public class OnSlasherCloneKill : Event
{
    public EnemyBehaviour Enemy;

    public OnSlasherCloneKill(EnemyBehaviour enemy)
    {
        Enemy = enemy;
    }
}
