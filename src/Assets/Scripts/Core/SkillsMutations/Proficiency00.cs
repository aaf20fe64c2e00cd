/// <summary>
/// Raises weapon damage by variables[0] percent on each parry of a boomerang damage source, and
/// tracks a running total capped at variables[1]. The tracked total is removed when a boomerang is
/// grabbed or the component is destroyed.
/// </summary>
public class Proficiency00 : Proficiency
{
    private int attackIncPerc;
    private int maxInc;
    private int totalInc;

    private void Start()
    {
        attackIncPerc = (int)proficiencyData.variables[0];
        maxInc = (int)proficiencyData.variables[1];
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
        // Other damage types are ignored, and parries stop counting once the tracked total reaches
        // maxInc.
        if (eventData.DamageSource.GetDamageType() == DamageType.Boomerang && totalInc < maxInc)
        {
            totalInc += attackIncPerc;
            if (totalInc > maxInc)
            {
                totalInc = maxInc;
            }

            player.IncreaseWeaponDamage(attackIncPerc);
        }
    }

    private void OnGrabBoomerang(OnGrabBoomerang eventData)
    {
        ResetValues();
    }

    private void ResetValues()
    {
        player.IncreaseWeaponDamage(-totalInc);
        totalInc = 0;
    }
}
