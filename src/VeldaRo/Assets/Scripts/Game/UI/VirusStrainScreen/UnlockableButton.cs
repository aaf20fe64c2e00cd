/*
 * Shows one of two visual groups and sets the button's interactability from a single unlocked
 * flag. Any reference left unassigned is skipped, so a button can use just some of the three.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Locks off buttons temporarily without permanently disabling them.
/// </summary>
public class UnlockableButton : MonoBehaviour
{
    [SerializeField] private GameObject unlockedAssets;
    [SerializeField] private GameObject lockedAssets;
    [SerializeField] private Button button;

    public void SetUnlocked(bool state)
    {
        if (unlockedAssets != null)
        {
            unlockedAssets.SetActive(state);
        }

        if (lockedAssets != null)
        {
            lockedAssets.SetActive(!state);
        }

        if (button != null)
        {
            button.interactable = state;
        }
    }
}
