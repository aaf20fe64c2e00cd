/// <summary>
/// Applies ReduceDashRegen with variables[0] on start and with the negated value on destroy.
/// </summary>
public class Proficiency15 : Proficiency
{
    private int dashRegenRedPerc;

    private void Start()
    {
        dashRegenRedPerc = (int)proficiencyData.variables[0];
        player.ReduceDashRegen(dashRegenRedPerc);
    }

    private void OnDestroy()
    {
        player.ReduceDashRegen(-dashRegenRedPerc);
    }
}
