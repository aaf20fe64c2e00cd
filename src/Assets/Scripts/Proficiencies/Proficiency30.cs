/// <summary>
/// Raises Lightfist's knock damage by the configured percentage on start and subtracts the same
/// amount on destroy.
/// </summary>
public class Proficiency30 : Proficiency
{
    private int damageIncPerc;

    private void Start()
    {
        damageIncPerc = (int)proficiencyData.variables[0];

        ((Lightfist)player).IncreaseKnockDamage(damageIncPerc);
    }

    private void OnDestroy()
    {
        ((Lightfist)player).IncreaseKnockDamage(-damageIncPerc);
    }

}
