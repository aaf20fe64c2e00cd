/*
 * Event carrying the player behaviour that has just spawned.
 */
using Dorradex.Managers;

public class OnPlayerSpawn : Event
{
    public PlayerBehaviour Player;

    public OnPlayerSpawn(PlayerBehaviour player)
    {
        Player = player;
    }
}
