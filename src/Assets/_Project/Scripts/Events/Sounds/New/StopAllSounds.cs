/*
 * Event with no data that asks listeners to stop every sound.
 */
using Dorradex.Managers;
using UnityEngine;

public class StopAllSounds : Dorradex.Managers.Event
{
    public StopAllSounds() { }
}
