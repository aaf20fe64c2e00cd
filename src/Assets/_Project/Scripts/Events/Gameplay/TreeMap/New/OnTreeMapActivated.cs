/*
 * Event with no data, published when the tree map is activated.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnTreeMapActivated : Dorradex.Managers.Event
{
    public OnTreeMapActivated() { }
}
