/*
 * Relays animation-event calls to the Lightfist owner, so attack, deflect, spawn and double-fist
 * timing follows the animation frames.
 */
using UnityEngine;

public class LightfistAnimationEvents : MonoBehaviour
{
    [SerializeField] private Lightfist owner;
    
    public void Attack()
    {
        owner.Attack();
    }

    public void EndAttack()
    {
        owner.EndAttack();
    }

    public void EndDeflect()
    {
        owner.EndDeflect();
    }

    public void EndSpawn()
    {
        owner.EndSpawn();
    }
    
    public void DoubleFistImpact()
    {
        owner.DoubleFistImpact();
    }
}
