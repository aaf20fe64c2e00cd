/*
 * Forwards five parameterless calls one-to-one to the Spark in owner, giving access to its attack,
 * deflect and spawn steps.
 */
using UnityEngine;

public class SparkAnimationEvents : MonoBehaviour
{
    [SerializeField] private Spark owner;

    public void Attack() { owner.Attack(); }
    public void EndAttack() { owner.EndAttack(); }
    public void Deflect() { owner.Deflect(); }
    public void EndDeflect() { owner.EndDeflect(); }
    public void EndSpawn() { owner.EndSpawn(); }
}
