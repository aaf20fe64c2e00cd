/*
 * Relays animation events to the Slasher set as owner. Attack applies the current combo hit, and
 * LockForward and UnlockForward switch its rotation off and on.
 */
using UnityEngine;

public class SlasherAnimationEvents : MonoBehaviour
{
    [SerializeField] private Slasher owner;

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

    public void LockForward()
    {
        owner.SetCanRotate(false);
    }

    public void UnlockForward()
    {
        owner.SetCanRotate(true);
    }

    public void EndSpawn()
    {
        owner.EndSpawn();
    }
}
