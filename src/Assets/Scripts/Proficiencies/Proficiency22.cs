/// <summary>
/// Lowers the player's damage taken by a configured percentage while a spark orbit runs. The start
/// event applies the reduction and the finish event removes the same amount.
/// </summary>
public class Proficiency22 : Proficiency
{
    private int damageTakenRedPerc;

    private void Start()
    {
        damageTakenRedPerc = (int)proficiencyData.variables[0];

        eventManager.Subscribe<OnSparkOrbitStarted>(OnSparkOrbitStarted);
        eventManager.Subscribe<OnSparkOrbitFinished>(OnSparkOrbitFinished);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnSparkOrbitStarted>(OnSparkOrbitStarted);
        eventManager.Unsubscribe<OnSparkOrbitFinished>(OnSparkOrbitFinished);
    }

    private void OnSparkOrbitStarted(OnSparkOrbitStarted eventData)
    {
        player.ReduceDamageTaken(damageTakenRedPerc);
    }

    private void OnSparkOrbitFinished(OnSparkOrbitFinished eventData)
    {
        // Passing the negated value undoes the start reduction, so each start must be paired with
        // one finish for the total to return to its base.
        player.ReduceDamageTaken(-damageTakenRedPerc);
    }


}
