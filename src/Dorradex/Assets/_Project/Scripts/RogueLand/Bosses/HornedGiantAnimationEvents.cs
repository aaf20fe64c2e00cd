using UnityEngine;

/// <summary>
/// Class that handles animation events for the HornedGiant boss
/// </summary>
public class HornedGiantAnimationEvents : MonoBehaviour
{
	/// <summary>
	/// Every event forwards to this owner, so it must be assigned in the inspector.
	/// </summary>
	[SerializeField] private HornedGiant owner;

	/// <summary>
	/// Event that calls the HornedGiant class to start a new arm smash.
	/// The balls that the arms shoot can be reflected
	/// </summary>
	public void ArmSmashMarkerEvent()
	{
		// In the clip this must fire before ArmSmashEvent, because ArmBulletSmash reads the
		// deflectable flags set here.
		owner.ArmBulletMarker();
	}

	/// <summary>
	/// Event that call the HornedGiant class to launch the bullets of each arm
	/// </summary>
	public void ArmSmashEvent()
	{
		// Right hand bullet smash
		owner.ArmBulletSmash(true);
		// Left hand bullet smash
		owner.ArmBulletSmash(false);
	}

	/// <summary>
	/// Event that call the HornedGiant class to launch a new spike rise
	/// </summary>
	public void SpikeRiseEvent()
	{
		owner.SpikeRise();
	}

	/// <summary>
	/// Evet that calls the HornedGiant class to launch the part of launch heavy smash
	/// </summary>
	public void HoldHeavySmashEvent()
	{
		// This starts the mark-and-smash sequence; HeavySmashEvent then fires on each landing.
		owner.HeavySmashHold();
	}

	/// <summary>
	/// Event used when the heavy smash colides with something
	/// </summary>
	public void HeavySmashEvent()
	{
		owner.HeavySmashCollision();
	}

	/// <summary>
	/// End of second phase even to enable behaviour on the main class after cinematic
	/// </summary>
	public void EndSecondPhaseEvent()
	{
		owner.EndSpawn();
	}

	/// <summary>
	/// Start ring bullet corrutine
	/// </summary>
	public void SpawnRingEvent()
	{
		owner.SpawnRing();
	}

	/// <summary>
	/// Forwards to DisableEntity on the owner.
	/// </summary>
	public void DisableEnemy()
	{
		owner.DisableEntity();
	}
}
