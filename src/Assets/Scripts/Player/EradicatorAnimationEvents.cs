/*
 * Relays animation events to the Eradicator set in owner. This lets clips trigger attack, deflect
 * and spawn steps and show or hide the held boomerang mesh.
 */
using UnityEngine;

public class EradicatorAnimationEvents : MonoBehaviour
{
    #region Attributes

    [SerializeField] private Eradicator owner = default;

    #endregion

    #region Base Animation Events

    public void Attack()
    {
        owner.Attack();
    }

    public void EndAttack()
    {
        owner.EndAttack();
    }

    public void Deflect()
    {
        owner.Deflect();
    }

    public void EndDeflect()
    {
        owner.EndDeflect();
    }

    public void EndSpawn()
    {
        owner.EndSpawn();
    }
    #endregion

    #region Animation Events

    private void EnableBoomerangMesh()
    {
        owner.EnableBoomerangMesh(true);
    }

    private void DisableBoomerangMesh()
    {
        owner.EnableBoomerangMesh(false);
    }

    #endregion
}
