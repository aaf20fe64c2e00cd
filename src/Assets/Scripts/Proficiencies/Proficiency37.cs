/// <summary>
/// Every physics step, gives Corrupted a weapon damage bonus while its eye is active and farther
/// away than the minimum distance. The bonus is removed as soon as the eye comes within that
/// distance or is deactivated, and statsIncreased keeps it from being added twice.
/// </summary>
public class Proficiency37 : Proficiency
{
    private int damageIncPerc;
    private float minDistance;
    private Corrupted corrupted;
    private bool statsIncreased;

    private void Start()
    {
        damageIncPerc = (int)proficiencyData.variables[0];
        minDistance = proficiencyData.variables[1];

        corrupted = (Corrupted)player;
    }

    private void FixedUpdate()
    {
        float distance = (corrupted.GetPosition() - corrupted.GetCorruptedEye().transform.position).magnitude;

        // Applying needs a distance strictly greater than minDistance, while removing needs at
        // most minDistance, so the bonus is off exactly at the boundary.
        if (!statsIncreased && distance > minDistance && corrupted.GetCorruptedEye().gameObject.activeSelf)
        {
            statsIncreased = true;
            corrupted.IncreaseWeaponDamage(damageIncPerc);
        }

        if (statsIncreased)
        {
            if (distance <= minDistance || !corrupted.GetCorruptedEye().gameObject.activeSelf)
            {
                statsIncreased = false;
                corrupted.IncreaseWeaponDamage(-damageIncPerc);

            }
        }
    }

}
