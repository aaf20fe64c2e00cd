/*
 * Event carrying the player's new health and a Revive flag, which is false unless a caller passes
 * true.
 */
using Dorradex.Managers;
public class OnPlayerHeal : Event
{
    public float NewHealth;
    public bool Revive;

    public OnPlayerHeal(float playerHealth, bool revive = false)
    {
        NewHealth = playerHealth;
        Revive = revive;
    }
}
