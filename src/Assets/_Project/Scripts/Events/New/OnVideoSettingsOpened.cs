/*
 * Event with no data, published when the video settings are opened.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnVideoSettingsOpened : Dorradex.Managers.Event
{
    public OnVideoSettingsOpened() { }
}
