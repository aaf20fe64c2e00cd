/// <summary>
/// Raises the player's active charge by the configured percentage while present and removes the
/// same amount when destroyed.
/// </summary>
public class Proficiency35 : Proficiency
{
    private int activeChargeIncPerc;

    private void Start()
    {
        activeChargeIncPerc = (int)proficiencyData.variables[0];
        player.IncreaseActiveCharge(activeChargeIncPerc);
    }

    private void OnDestroy()
    {
        player.IncreaseActiveCharge(-activeChargeIncPerc);
    }

}
