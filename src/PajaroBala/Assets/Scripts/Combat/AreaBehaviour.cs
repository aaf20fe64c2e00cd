/*
 * Marks this damage source as area damage in Awake. When shakeCamera is set, it also publishes an
 * explosion event each time it is enabled.
 */
using Dorradex.Managers;
using UnityEngine;

public class AreaBehaviour : DamageSource
{

    [Header("AREA")]
    [SerializeField] private bool shakeCamera;

    protected override void Awake()
    {
        base.Awake();
        type = DamageType.Area;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (shakeCamera)
        {
            eventBus.Publish(new OnExplosionTriggered());
        }
    }
}
