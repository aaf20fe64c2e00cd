/*
 * Serializable pairing of a challenge id with its icon sprite.
 */
using System;
using UnityEngine;

[Serializable]
public class ChallengeAssets
{
    public int challengeId;
    public Sprite icon;
}
