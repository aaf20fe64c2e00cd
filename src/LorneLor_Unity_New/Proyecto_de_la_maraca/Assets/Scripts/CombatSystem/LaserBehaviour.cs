/*
 * A laser DamageSource drawn with a LineRenderer, or with a LightningLine when one is present.
 * ShootLaser cuts the beam at the first obstacle, draws it, plays the shoot particles, sweeps a
 * sphere along it to hit entities, and fades the width. Tick lasers sweep again every Update,
 * limited by the base per-collider cooldown. Hit particles play when the bus reports enemy or
 * player damage caused by this source. Trigger toggling is emptied, so base timers only count down
 * and end the laser through Disable.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LaserBehaviour : DamageSource
{
    #region VARIABLES
    [Header("LASER")]

    [SerializeField]
    private GameObject laserHitPrefab;
    [SerializeField]
    private GameObject laserShootPrefab;

    private LineRenderer line;
    private float initWidth;
    private LayerMask entityLayer;
    private int laserShootId;
    private int laserHitId;
    private LightningLine lightningLine;
    private Coroutine changeWidthCoroutine;
    #endregion
    protected override void Awake()
    {
        base.Awake();
        type = DamageType.Laser;
        line = GetComponent<LineRenderer>();
        lightningLine = GetComponent<LightningLine>();
        initWidth = line.startWidth;
        // Bitmask holding both combat layers. It is the filter for the hit sweep in UseRaycast.
        entityLayer = (1 << LayerMask.NameToLayer("Enemy Combat") | 1 << LayerMask.NameToLayer("Player Combat"));

        if (laserShootPrefab != null)
        {
            // Registers the prefab with the particle manager. The returned id is used later to
            // fetch an instance in PlayShootFX.
            laserShootId = RunManager.Instance.GetParticleManager().AddParticleSystem(laserShootPrefab, 2, true, transform.parent);
        }

        if (laserHitPrefab != null)
        {
            laserHitId = RunManager.Instance.GetParticleManager().AddParticleSystem(laserHitPrefab, 4, true, transform.parent);
        }

        eventBus.Subscribe<OnEnemyHit>(OnEnemyHit);
        eventBus.Subscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
    }

    private void OnDestroy()
    {
        // Skips unsubscribing when the app controller is already gone.
        if (AppController.Instance == null)
        {
            return;
        }

        eventBus.Unsubscribe<OnEnemyHit>(OnEnemyHit);
        eventBus.Unsubscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Stops the width fade and any tick cooldowns. The base OnEnable clears the cooldown list
        // they would have emptied.
        StopAllCoroutines();
    }

    protected override void Update()
    {
        if (hitType == HitType.Tick)
        {
            UseRaycast();
        }
        base.Update();
    }

    private IEnumerator ChangeWidth(float oldValue, float newValue, float duration)
    {
        float t = 0f;
        while (t < duration)
        {
            line.widthMultiplier = Mathf.Lerp(oldValue, newValue, t / duration);
            yield return null;
            // Time advances at double rate, so the fade ends after half of duration. Example:
            // lifeTime 1 fades over about 0.5 s.
            t += Time.deltaTime * 2;
        }
    }

    public void ShootLaser(Vector3 initPos, Vector3 direction, float laserDistance = 20f)
    {
        Vector3 finalPos = initPos + direction.normalized * laserDistance;
        // The beam stops at the first obstacle, or else runs the full distance (20 units by
        // default).
        if (Physics.Raycast(initPos, direction, out RaycastHit hit, laserDistance, 1 << LayerMask.NameToLayer("Obstacles")))
        {
            finalPos = hit.point;
        }
        SetPositions(initPos, finalPos);
        PlayShootFX(initPos, finalPos);
        // Sweeps once right away. Non-tick lasers hit only here, since Update sweeps only for Tick
        // lasers.
        UseRaycast();

        // Restores full width before starting a new fade toward 0 over lifeTime.
        line.widthMultiplier = initWidth;
        line.startWidth = initWidth;
        line.endWidth = initWidth;
        changeWidthCoroutine = StartCoroutine(ChangeWidth(initWidth, 0, lifeTime));
    }

    public void SetPositions(Vector3 start, Vector3 end)
    {
        if (lightningLine != null)
        {
            lightningLine.SetStartPoint(start);
            lightningLine.SetEndPoint(end);
            return;
        }
        line.positionCount = 2;
        line.SetPositions(new Vector3[] { start, end });
    }

    public override void Disable()
    {
        base.Disable();

        ResetPositions();
    }

    public void ResetPositions()
    {
        line.positionCount = 2;
        line.SetPosition(0, Vector3.zero);
        line.SetPosition(1, Vector3.zero);
    }

    private void UseRaycast()
    {
        // Reads the endpoints back from whichever renderer drew them, so the sweep matches the
        // visible beam.
        Vector3 startPos = lightningLine != null ? lightningLine.GetStartPoint() : line.GetPosition(0);
        Vector3 direction = (lightningLine != null ? lightningLine.GetEndPoint() : line.GetPosition(1)) - startPos;
        // Sphere radius is a quarter of the base width. Example: initWidth 0.4 gives 0.1.
        RaycastHit[] hits = Physics.SphereCastAll(startPos, initWidth * .25f, direction.normalized, direction.magnitude, entityLayer);
        for (int i = 0; i < hits.Length; i++)
        {
            // Only tick hits fill entitiesWithTick, so non-tick lasers hit every collider the
            // sweep finds.
            if (!entitiesWithTick.Contains(hits[i].collider))
            {
                TriggerHit(hits[i].collider);
            }
        }
    }

    private void PlayShootFX(Vector3 position, Vector3 target)
    {
        if (laserShootPrefab == null)
        {
            return;
        }

        ParticleSystem particle = RunManager.Instance.GetParticleManager().GetParticleSystem(laserShootId);
        if (particle != null)
        {
            particle.transform.localPosition = position;
            particle.transform.LookAt(target);
            particle.Play();
        }
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (eventData.DamageSource == this)
        {
            PlayHitFX(eventData.Enemy.GetParticlesRoot().position);
        }
    }

    private void OnPlayerDamageReceived(OnPlayerDamageReceived eventData)
    {
        if (eventData.DamageSource == this)
        {
            PlayHitFX(eventData.Player.GetParticlesRoot().position);
        }
    }

    private void PlayHitFX(Vector3 position)
    {
        if (laserHitPrefab == null)
        {
            return;
        }

        ParticleSystem particle = RunManager.Instance.GetParticleManager().GetParticleSystem(laserHitId);
        if (particle != null)
        {
            particle.transform.localPosition = position;
            particle.Play();
        }
    }

    /// <summary>
    /// Changes the laser's width, not its transform scale. It stops any running fade, and the new
    /// width applies from the next ShootLaser and sweep.
    /// </summary>
    public override void SetSize(float size)
    {
        if (changeWidthCoroutine != null)
        {
            StopCoroutine(changeWidthCoroutine);
        }
        initWidth = size;
    }

    /// <summary>
    /// Empty on purpose for lasers: base timer expiry and enable calls leave the colliders
    /// untouched.
    /// </summary>
    protected override void SetEnableTrigger(bool state)
    {
    }
}
