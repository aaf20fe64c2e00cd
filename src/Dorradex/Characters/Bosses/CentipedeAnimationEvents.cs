/*
 * Relays the centipede animator's animation events to its Centipede owner, so spawn end, each
 * volley and the spawn effect fire on animation frames.
 */
using UnityEngine;

public class CentipedeAnimationEvents : MonoBehaviour
{
    [SerializeField] private Centipede owner;

    public void EndSpawnEvent()
    {
        owner.EndSpawn();
    }

    private void ShootHalfWaveEvent()
    {
        owner.ShootHalfWave();
    }

    private void ShootJumpEvent()
    {
        owner.ShootJump();
    }

    private void ShootRingEvent()
    {
        owner.ShootRing();
    }

    private void ShootChaseEvent()
    {
        owner.ShootChase();
    }

    private void PlaySpawnFXEvent()
    {
        owner.PlaySpawnFX();
    }
}
