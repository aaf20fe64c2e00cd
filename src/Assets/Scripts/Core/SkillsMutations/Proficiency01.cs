/// <summary>
/// Grants a stacking damage-taken reduction on each boomerang parry, variables[0] per parry up to
/// variables[1] in total. The whole reduction is given back when a boomerang is grabbed or the
/// component is destroyed.
/// </summary>
public class Proficiency01 : Proficiency
{
    private int damageTakenRedPerc;
    private int maxRed;
    private int totalRed;

    private void Start()
    {
        damageTakenRedPerc = (int)proficiencyData.variables[0];
        maxRed = (int)proficiencyData.variables[1];
        eventManager.Subscribe<OnPlayerParry>(this.OnPlayerParry);
        eventManager.Subscribe<OnGrabBoomerang>(this.OnGrabBoomerang);
    }

    private void OnDestroy()
    {
        ResetValues();

        eventManager.Unsubscribe<OnPlayerParry>(this.OnPlayerParry);
        eventManager.Unsubscribe<OnGrabBoomerang>(this.OnGrabBoomerang);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Boomerang && totalRed < maxRed)
        {
            // Only the clamped difference is applied. With 10 per parry and a cap of 25, the third
            // parry adds 5 rather than 10.
            int previousRed = totalRed;
            totalRed += damageTakenRedPerc;
            if (totalRed > maxRed)
            {
                totalRed = maxRed;
            }

            player.ReduceDamageTaken(totalRed - previousRed);
        }
    }

    private void OnGrabBoomerang(OnGrabBoomerang eventData)
    {
        ResetValues();
    }

    private void ResetValues()
    {
        player.ReduceDamageTaken(-totalRed);
        totalRed = 0;
    }
}
