/*
 * Drives the look of one world capsule on the map: EnableWorld opens it with the bridge shown and
 * the door hidden, SelectWorld plays the close feedback, and SetAsCompleted swaps door and bridge
 * back, plays the completion laser and closes it.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class WorldCapsule : MonoBehaviour
{
    [Header("ELEMENTS")]
    [SerializeField]
    private GameObject worldFeedback;
    [SerializeField]
    private GameObject bridge;
    [SerializeField]
    private GameObject door;

    [Header("FEEDBACKS")]
    [SerializeField]
    private MMFeedbacks fOpenCapusle;
    [SerializeField]
    private MMFeedbacks fCloseCapusle;
    [SerializeField]
    private MMFeedbacks flaserCompleteWorld;

    private bool isCompleted;

    public void EnableWorld()
    {
        door.SetActive(false);
        bridge.SetActive(true);
        worldFeedback.SetActive(true);

        fOpenCapusle.PlayFeedbacks();
    }

    public void SelectWorld()
    {
        fCloseCapusle.PlayFeedbacks();
    }

    public void SetAsCompleted()
    {
        // Only SetAsCompleted sets this, and nothing in this class clears it.
        isCompleted = true;

        door.SetActive(true);
        bridge.SetActive(false);
        worldFeedback.SetActive(true);
        flaserCompleteWorld.PlayFeedbacks();

        fCloseCapusle.PlayFeedbacks();
    }

    public bool IsCompleted() { return isCompleted; }
}
