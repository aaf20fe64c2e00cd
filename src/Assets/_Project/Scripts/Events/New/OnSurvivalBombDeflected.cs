/*
 * Event with no data, published when a survival bomb is deflected.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnSurvivalBombDeflected : Dorradex.Managers.Event
{
    public OnSurvivalBombDeflected() { }
}
