/*
 * Event with no data, published when a Spark orbit finishes.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnSparkOrbitFinished : Dorradex.Managers.Event
{
    public OnSparkOrbitFinished() { }
}
