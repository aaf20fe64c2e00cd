/*
 * Event with no data, published when the tree map is deactivated.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnTreeMapDeactivated : Dorradex.Managers.Event
{
    public OnTreeMapDeactivated() { }
}
