/*
 * Event with no data, published when a Spark orbit starts.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnSparkOrbitStarted : Dorradex.Managers.Event
{
    public OnSparkOrbitStarted() { }
}
