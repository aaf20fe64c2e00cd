/*
 * Event with no data, published when a table has loaded.
 */
using Dorradex.Managers;
using UnityEngine;


public class OnTableLoaded : Dorradex.Managers.Event
{
    public OnTableLoaded()
    {
    }
}
