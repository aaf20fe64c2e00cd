/// <summary>
/// Extends the Gunslinger's turret duration by variables[0] on start and removes the same amount on
/// destroy, so the effect ends with the component.
/// </summary>
public class Proficiency17 : Proficiency
{
    private int turretDurationIncPerc;

    private void Start()
    {
        this.turretDurationIncPerc = (int)proficiencyData.variables[0];
        ((Gunslinger)player).IncreaseTurretsDuration(turretDurationIncPerc);
    }

    private void OnDestroy()
    {
        ((Gunslinger)player).IncreaseTurretsDuration(-turretDurationIncPerc);
    }
}
