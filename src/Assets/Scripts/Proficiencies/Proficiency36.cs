/// <summary>
/// Heals the player by a fixed amount, read from the first data variable, each time a corrupted
/// shield breaks.
/// </summary>
public class Proficiency36 : Proficiency
{
    private float healing;

    private void Start()
    {
        healing = proficiencyData.variables[0];

        eventManager.Subscribe<OnCorruptedShieldBroken>(OnCorruptedShieldBroken);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnCorruptedShieldBroken>(OnCorruptedShieldBroken);
    }

    private void OnCorruptedShieldBroken(OnCorruptedShieldBroken eventData)
    {
        player.Heal(healing, false);
    }

}
