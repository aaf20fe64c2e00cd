using System;
using MoreMountains.Feedbacks;
using UnityEngine;

/// <summary>
/// Serializable references for a protective wall: its object, particles, start and end feedbacks,
/// and shield collider.
/// </summary>
[Serializable]
public class ProtectiveWall
{
    public GameObject protectiveWall;
    public ParticleSystem wallFX;
    public MMFeedbacks startWall, endWall;
    public Collider shield;
}
