/// <summary>
/// Passes the negated variables[0] to IncreaseWallSpeedReduction on start, which lowers the
/// Gunslinger's wall speed reduction. The positive value is passed back on destroy.
/// </summary>
public class Proficiency16 : Proficiency
{
    private int speedIncPerc;

    private void Start()
    {
        this.speedIncPerc = (int)proficiencyData.variables[0];
        ((Gunslinger)player).IncreaseWallSpeedReduction(-speedIncPerc);
    }

    private void OnDestroy()
    {
        ((Gunslinger)player).IncreaseWallSpeedReduction(speedIncPerc);
    }
}
