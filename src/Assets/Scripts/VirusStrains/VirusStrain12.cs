/*
 * Dashing with no dash charges left makes the player take more damage for a set duration. Only one
 * increase is active at a time, and dashes during it do not extend it.
 */
using UnityEngine;

public class VirusStrain12 : VirusStrain
{
    private int damageTakenIncPerc;
    private float duration;
    private bool reductionApplied;

    private void Start()
    {
        damageTakenIncPerc = (int)virusData.variables[0];
        duration = virusData.variables[1];

        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
    }

    private void OnDestroy()
    {
        CancelInvoke();
        // Cancelling the pending reset and then calling it directly removes any increase that is
        // still active on destroy.
        ResetReduction();

        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        if (!reductionApplied && player.GetDashStats().currCharges == 0)
        {
            reductionApplied = true;
            player.ReduceDamageTaken(-damageTakenIncPerc);

            // Invoke finds ResetReduction by its name string, so renaming it breaks the timer.
            Invoke("ResetReduction", duration);
        }
    }

    private void ResetReduction()
    {
        if (!reductionApplied) return;

        reductionApplied = false;
        player.ReduceDamageTaken(damageTakenIncPerc);
    }
}
