/*
 * Event describing a finished run: the player, the damage source, a death flag, the run timer, a
 * delay, and the game stage read from the progression manager when the event is built.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnRunCompleted : Dorradex.Managers.Event
{
    public bool PlayerIsDead;
    public PlayerBehaviour Player;
    public DamageSource DamageSource;
    public Vector3 RunTimer;
    public GameStage gameStage;
    public float DeadDelay;

    public OnRunCompleted(PlayerBehaviour player, DamageSource damageSource, bool playerDied, Vector3 runTimer, float deadDelay)
    {
        Player = player;
        DamageSource = damageSource;
        PlayerIsDead = playerDied;
        RunTimer = runTimer;
        DeadDelay = deadDelay;
        gameStage = AppController.Instance.GetProgressionManager().GetGameStage();
    }

    /// <summary>
    /// Reads RunTimer as hours, minutes and seconds, truncating each part, so (1, 2, 3.9) gives
    /// 3600 + 120 + 3 = 3723.
    /// </summary>
    public int GetTimeInSeconds()
    {
        return 0 + ((int)RunTimer.x * 3600) + ((int)RunTimer.y * 60) + (int)RunTimer.z;
    }
}
