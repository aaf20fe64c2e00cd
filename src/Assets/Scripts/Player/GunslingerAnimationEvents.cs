/*
 * Forwards the end-of-spawn animation event to the assigned Gunslinger.
 */
using UnityEngine;

public class GunslingerAnimationEvents : MonoBehaviour
{
    #region Attributes

    [SerializeField] private Gunslinger owner = default;

    #endregion

    #region Animation Events

    public void EndSpawn()
    {
        owner.EndSpawn();
    }
    #endregion
}
