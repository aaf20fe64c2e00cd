/*
 * Challenge room that adds traps from the chosen layout variant on top of the base room setup,
 * then listens for reward pickups.
 */
using Dorradex.Managers;
using UnityEngine;

public class ChallengeRoomController : RoomController
{
    protected override void Awake()
    {
        base.Awake();
    }

    public override void Create(int difficulty)
    {
        base.Create(difficulty);

        // The first trap is created unconditionally, so each variant needs at least one trap
        // listed.
        GameObject trap1 = Instantiate(instantiableAssets[randomVar].traps[0], WorldManager.Instance.GetWorldRoot());
        trap1.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);

        // Extra traps here appear at lower difficulty. Difficulty 1 adds traps two and three,
        // difficulty 2 adds only trap three, and difficulty 3 or more adds none, each only if the
        // variant lists it.
        if (difficulty < 2 && instantiableAssets[randomVar].traps.Length > 1)
        {
            GameObject trap2 = Instantiate(instantiableAssets[randomVar].traps[1], WorldManager.Instance.GetWorldRoot());
            trap2.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
        }

        if (difficulty < 3 && instantiableAssets[randomVar].traps.Length > 2)
        {
            GameObject trap3 = Instantiate(instantiableAssets[randomVar].traps[2], WorldManager.Instance.GetWorldRoot());
            trap3.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
        }

        trap1.SetActive(true);

        eventBus.Subscribe<OnRewardItemPicked>(OnRewardItemPicked);
    }
}
