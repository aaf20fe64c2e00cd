/*
 * Animates two shader floats on every material of the listed renderers each physics step. The
 * dissolve value is seeded by SetPlayerDissolveEffect and set moving by
 * ActivatePlayerDissolveEffect. The hit flicker is raised by ActivateHitEffect and decays in
 * CheckHitEffect. SetPlayerDissolveEffect should come first so the start value and direction
 * agree.
 */
using UnityEngine;

public class PlayerVisualEffects : MonoBehaviour
{
    [Range(0f, 1f)]
    [SerializeField] private float hitAmount = 1f;

    [Range(0f, 1f)]
    [SerializeField] private float dissolveAmount = 1f;

    [SerializeField] private Renderer[] playerMaterial;

    private bool playerAppearing = true;
    private float currentHitAmount;
    private float playerCurrentDissolveAmount;
    private float playerDissolveSpeed;

    private bool isPlayerDissolving;

    #region Updaters

    private void FixedUpdate()
    {
        CheckDissolve();
        CheckHitEffect();
    }

    #endregion

    #region Dissolve Effect

    public void ActivatePlayerDissolveEffect(float newSpeed = 2)
    {
        isPlayerDissolving = true;
        playerDissolveSpeed = newSpeed;
    }

    /// <summary>
    /// Appearing starts at dissolveAmount and counts down; disappearing starts at 0 and counts up.
    /// The value is written at once so the next frame already shows it.
    /// </summary>
    public void SetPlayerDissolveEffect(bool appearing = true)
    {
        playerAppearing = appearing;

        if (appearing)
        {
            playerCurrentDissolveAmount = dissolveAmount;
        }
        else
        {
            playerCurrentDissolveAmount = 0f;
        }

        for (int m = 0; m < playerMaterial.Length; m++)
        {
            for (int n = 0; n < playerMaterial[m].materials.Length; n++)
            {
                playerMaterial[m].materials[n].SetFloat("Vector1_36FDF479", playerCurrentDissolveAmount);
            }
        }
    }

    private void CheckDissolve()
    {
        if (isPlayerDissolving)
        {
            if (playerAppearing)
            {
                // E.g. speed 2 with a 0.02 s step moves 0.04 per step, so a range of 1 takes about
                // 25 steps, half a second.
                playerCurrentDissolveAmount -= Time.deltaTime * playerDissolveSpeed;
            }
            else
            {
                playerCurrentDissolveAmount += Time.deltaTime * playerDissolveSpeed;
            }

            for (int m = 0; m < playerMaterial.Length; m++)
            {
                for (int n = 0; n < playerMaterial[m].materials.Length; n++)
                {
                    playerMaterial[m].materials[n].SetFloat("Vector1_36FDF479", playerCurrentDissolveAmount);
                }
            }

            // Bounds are checked after writing, so the last value sent to the shader lies just
            // past 0 or dissolveAmount.
            if (playerCurrentDissolveAmount < 0f)
            {
                isPlayerDissolving = false;
            }

            if (!playerAppearing && playerCurrentDissolveAmount > dissolveAmount)
            {
                isPlayerDissolving = false;
            }
        }
    }

    #endregion

    #region Hit Effect

    public void ActivateHitEffect()
    {
        currentHitAmount = hitAmount;
    }

    private void CheckHitEffect()
    {
        if (currentHitAmount > 0)
        {
            // Decays 5 per second, so a hitAmount of 1 fades in about 0.2 s. Updates stop once the
            // value reaches 0 or below.
            currentHitAmount -= Time.deltaTime * 5f;

            for (int m = 0; m < playerMaterial.Length; m++)
            {
                for (int n = 0; n < playerMaterial[m].materials.Length; n++)
                {
                    playerMaterial[m].materials[n].SetFloat("FlickerValue", currentHitAmount);
                }
            }
        }
    }

    #endregion
}
