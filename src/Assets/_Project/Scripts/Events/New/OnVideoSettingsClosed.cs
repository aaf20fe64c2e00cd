/*
 * Event with no data, published when the video settings are closed.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnVideoSettingsClosed : Dorradex.Managers.Event
{
    public OnVideoSettingsClosed() { }
}
