/*
 * Turns the waterfall trigger on when the room is created and off when it unloads. Once challenge
 * 1 is unlocked, it disables the saps interaction.
 */
using UnityEngine;
using Dorradex.Managers;

public class W1Quest00RoomController : RoomController {
    [Header("W1 QUEST 00")]
    [SerializeField] Collider waterfallTrigger;
    [SerializeField] InteractiveDialog saps;
    [SerializeField] GameObject roof;

    public override void Create(int difficulty) {
        base.Create(difficulty);

        waterfallTrigger.enabled = true;

        if (AppController.Instance.GetProgressionManager().GetChallenges().IsUnlocked(1)) {
            saps.DisableInteractiveObject();
        }
    }

    protected override void OnRoomUnloaded(OnRoomUnloaded eventData) {
        base.OnRoomUnloaded(eventData);

        // OnRoomUnloaded checks the trigger for null before touching it.
        if(waterfallTrigger != null) {
            waterfallTrigger.enabled = false;
        }
    }

    #region COLLIDERS
    /// <summary>
    /// Only colliders on the Player layer toggle the roof: it is hidden while the player is inside
    /// the trigger and shown again when the player leaves.
    /// </summary>
    private void OnTriggerEnter(Collider collider) {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player")) {
            roof.SetActive(false);
        }
    }

    private void OnTriggerExit(Collider collider) {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player")) {
            roof.SetActive(true);
        }
    }
    #endregion
}
