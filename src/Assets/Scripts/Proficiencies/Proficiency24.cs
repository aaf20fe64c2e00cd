/// <summary>
/// Each enemy death caused by Spark's current active damage source extends that active's duration
/// by the configured time, which is read from the first data variable.
/// </summary>
public class Proficiency24 : Proficiency
{
    private float time;

    private void Start()
    {
        time = proficiencyData.variables[0];
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.DamageSource == ((Spark)player).GetActiveDS()) {
            ((Spark)player).ExtendActiveDuration(time);
        }
    }

}
