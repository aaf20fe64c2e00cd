/// <summary>
/// Applies a recalled-orb bonus for Spark. When a shot leaves the orbit empty, the recalled-orb
/// extra damage is set to the configured percentage, and grabbing any orb clears it back to zero.
/// </summary>
public class Proficiency23 : Proficiency
{
    private int damageIncPerc;
    private Spark spark;

    void Start()
    {
        damageIncPerc = (int)proficiencyData.variables[0];

        eventManager.Subscribe<OnSparkGrabOrb>(OnSparkGrabOrb);
        eventManager.Subscribe<OnSparkShootOrb>(OnSparkShootOrb);

        // The cast throws if the active player is not a Spark, so this proficiency only works on
        // that character.
        spark = (Spark)player;
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnSparkGrabOrb>(OnSparkGrabOrb);
        eventManager.Unsubscribe<OnSparkShootOrb>(OnSparkShootOrb);
    }

    private void OnSparkShootOrb(OnSparkShootOrb eventData)
    {
        if (spark.IsOrbitEmpty()) 
        {
            spark.RecalledOrbExtraDamage = damageIncPerc;
        }
    }

    private void OnSparkGrabOrb(OnSparkGrabOrb eventData)
    {
        spark.RecalledOrbExtraDamage = 0;
    }

}
