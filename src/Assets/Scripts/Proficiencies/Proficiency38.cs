/// <summary>
/// Each time the Corrupted eye moves, raises eye damage for a fixed duration, after which
/// ResetIncrements removes it. Moves during an active bonus are ignored, so the timer is not
/// refreshed.
/// </summary>
public class Proficiency38 : Proficiency
{
    private int damageIncPerc;
    private float duration;
    private bool incrementApplied;

    private void Start()
    {
        damageIncPerc = (int)proficiencyData.variables[0];
        duration = proficiencyData.variables[1];

        eventManager.Subscribe<OnCorruptedEyeMoved>(OnCorruptedEyeMoved);
    }

    private void OnDestroy()
    {
        // Cancelling the pending reset and then calling it directly removes any bonus that is
        // still active on destroy.
        CancelInvoke();
        ResetIncrements();
        eventManager.Unsubscribe<OnCorruptedEyeMoved>(OnCorruptedEyeMoved);
    }

    private void OnCorruptedEyeMoved(OnCorruptedEyeMoved eventData)
    {
        if (incrementApplied) return;

        incrementApplied = true;
        ((Corrupted)player).IncreaseEyeDamage(damageIncPerc);

        // Invoke looks the method up by its name string, so renaming ResetIncrements breaks the
        // timer.
        Invoke("ResetIncrements", duration);
    }

    private void ResetIncrements()
    {
        if (!incrementApplied) return;
            
        incrementApplied = false;
        ((Corrupted)player).IncreaseEyeDamage(-damageIncPerc);
    }

}
