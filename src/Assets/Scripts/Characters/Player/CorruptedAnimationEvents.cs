/*
 * Relays animation event calls to the linked Corrupted, so clips can trigger its attack, deflect,
 * spawn-end and tentacle steps.
 */
using UnityEngine;

public class CorruptedAnimationEvents : MonoBehaviour
{
    [SerializeField] private Corrupted owner;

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

    public void EnableTentacles()
    {
        owner.EnableTentacleMeshes();
    }
}
