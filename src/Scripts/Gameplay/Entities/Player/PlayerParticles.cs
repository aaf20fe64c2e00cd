/*
 * Serializable struct grouping six ParticleSystem references under one field.
 */
using System;
using UnityEngine;

[Serializable]
public struct PlayerParticles
{
    public ParticleSystem dashForward, activeReady, healthPickUp, death, spawn, orbPickUp;
}
