using Dorradex.Managers;
using UnityEngine;

// DPS meter to help out with balance changes
public class DPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;
    private IEventBus eventBus;

    bool inCombat;

    float totalDmgPerSec;
    float charDmgPerSec;

    float totalDmgDealt;
    float charDmgDealt;

    private void Start()
    {
        // Hides itself on Start, so the meter stays off unless something reactivates it.
        this.gameObject.SetActive(false);
    }
}
