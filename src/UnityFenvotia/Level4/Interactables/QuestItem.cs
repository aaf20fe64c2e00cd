/*
 * A quest pickup that runs the base interaction and then deactivates its own GameObject, so it
 * disappears and can't be used again.
 */
using Dorradex.Managers;
using UnityEngine;

public class QuestItem : InteractiveObject
{
    [Header("ITEM")]
    [SerializeField] QuestItemType item;
    [Tooltip("Values of the insight. Leave in -1 if no insight")]
    [SerializeField] protected Vector2 insight = new Vector2(-1, -1);

    protected override void Interact()
    {
        base.Interact();
        
        gameObject.SetActive(false);
    }
}
