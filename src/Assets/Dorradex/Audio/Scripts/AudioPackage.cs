using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// ScriptableObject grouping a list of sound groups with the sound manager track they play on.
/// </summary>
public class AudioPackage : ScriptableObject
{
    public List<SoundGroup> sounds;
    public MMSoundManager.MMSoundManagerTracks trackType;
}
