/*
 * Relays the Spider's animation events from the animator object to the owner's methods, through an
 * owner reference set in the inspector.
 */
using UnityEngine;

public class SpiderAnimationEvents : MonoBehaviour
{
    [SerializeField] private Spider owner = null;

    private void ShootSpikesEvent() { owner.ShootSpikes(); }

    private void LandEvent() { owner.Land(); }
    private void JumpEvent() {  owner.Jump(); }
    private void ShootLineEvent() {  owner.ShootLine(); }
    private void PlayLandPSEvent() { owner.PlayLandPS(); }
}
