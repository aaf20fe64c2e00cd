/*
 * Adds variables[0] percent deflect damage to the active Eradicator while it has no boomerang. The
 * state is polled every physics step, and the bonus is removed when the boomerang returns or the
 * component is destroyed.
 */
using Dorradex.Managers;

public class Proficiency02 : Proficiency
{
    private int deflectIncPerc;
    /// <summary>
    /// Keeps the bonus from stacking on every step.
    /// </summary>
    private bool applied;
    private Eradicator eradicator;

    private void Start()
    {
        deflectIncPerc = (int)proficiencyData.variables[0];
        eradicator = (Eradicator)RunManager.Instance.GetActivePlayer();
    }

    private void FixedUpdate()
    {
        if (!applied && !eradicator.HasBoomerang())
        {
            eradicator.IncreaseDeflectDamage(deflectIncPerc);
            applied = true;
        }

        if (applied && eradicator.HasBoomerang())
        {
            eradicator.IncreaseDeflectDamage(-deflectIncPerc);
            applied = false;
        }
    }

    private void OnDestroy()
    {
        if (applied)
        {
            eradicator.IncreaseDeflectDamage(-deflectIncPerc);
            applied = false;
        }
    }
}
