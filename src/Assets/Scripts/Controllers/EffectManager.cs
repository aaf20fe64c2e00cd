/*
 * Turns game events from the event bus into visual and camera feedback: a hit tint on a
 * post-processing material, an expanding shockwave set through global shader values, and named
 * feedback objects that play or stop. Start subscribes the handlers, resets the shader values and
 * initializes every feedback in the list. OnDestroy unsubscribes them, so Start must already have
 * run. FixedUpdate fades the hit tint and grows the shockwave radius, using values that
 * SetNegativeFilter and StartShockWave set. The bullet colour getters only hand back colours set
 * in the inspector.
 */
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class EffectManager : MonoBehaviour
{
    #region REFERENCES

    private IEventBus eventBus;

    [SerializeField] UniversalRendererData rendererData;

    [Header("MATERIALS")]
    [SerializeField] private Material customPostProcessing;
    /// <summary>
    /// Current strength of the hit tint. SetNegativeFilter sets it, and CheckNegativeFilter lowers
    /// it by 4 per second, so a value of 1 fades to 0 in 0.25 s.
    /// </summary>
    private float negativeFilterValue;

    [SerializeField] private Color deflectableNormal;
    /// <summary>
    /// The emissive colours allow HDR values and no alpha, so they can be brighter than 1 for glow.
    /// </summary>
    [SerializeField, ColorUsage(false, true)] private Color deflectableEmissive;
    [SerializeField] private Color nonDeflectableNormal;
    [SerializeField, ColorUsage(false, true)] private Color nonDeflectableEmissive;

    [Header("FEEDBACKS")]
    [SerializeField] private MMFeedbackCameraShake feedbackCameraShake;
    [SerializeField] private List<FeedbackObject> feedbacksList;

    /// <summary>
    /// The current point starts equal to the maximum, so FixedUpdate animates nothing until
    /// StartShockWave resets it to 0. At speed 20 and a maximum of 20, one wave lasts about one
    /// second.
    /// </summary>
    private float explosionSpeed = 20f;
    private float shockwaveCurrentPoint = 20f;
    private float shockwaveMaxDistance = 20f;
    private Vector3 shockWavePosition;

    /// <summary>
    /// This is compared against absolute health. At 25 or below, damage starts the LowHp feedback,
    /// and only a heal that ends above 25 stops it.
    /// </summary>
    private float lowHpThreshold = 25f;

    #endregion

    #region INITIALIZE

    void Start()
    {
        // The bus is fetched here, not in a field initializer, and OnDestroy depends on this
        // assignment having happened.
        eventBus = AppController.Instance.GetEventManager();

        // Player
        eventBus.Subscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
        // Level
        eventBus.Subscribe<OnGamePaused>(OnGamePaused);
        eventBus.Subscribe<OnGameUnpaused>(OnGameUnpaused);
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
        eventBus.Subscribe<OnPlayerHeal>(OnPlayerHeal);
        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Subscribe<OnEnemyHit>(OnEnemyHit);

        // Reset Material Values
        customPostProcessing.SetFloat("HitEffect", 0f);
        // The shockwave stays disabled until StartShockWave enables it.
        Shader.SetGlobalFloat("Schockwave_Enabled", 0f);

        // Initialize Feedbacks
        foreach (FeedbackObject feed in feedbacksList)
        {
            // Each feedback is initialized once before anything can play it by name.
            feed.feedback.Initialization();
        }
    }

    #endregion

    #region FIXED UPDATE

    void FixedUpdate()
    {
        CheckNegativeFilter();

        if (shockwaveCurrentPoint < shockwaveMaxDistance)
        {
            // Inside FixedUpdate, Time.deltaTime gives the fixed step. With a 0.02 step, the
            // radius grows by 0.4 per step, so it reaches 20 in about 50 steps, and the last value
            // can pass 20 by up to one step.
            shockwaveCurrentPoint += Time.deltaTime * explosionSpeed;

            Shader.SetGlobalFloat("Schockwave_Distance", shockwaveCurrentPoint);
            Shader.SetGlobalVector("Schockwave_Position", shockWavePosition);
        }
    }

    #endregion

    #region DESTROY

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Unsubscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
        eventBus.Unsubscribe<OnEnemyHit>(OnEnemyHit);
        eventBus.Unsubscribe<OnGamePaused>(OnGamePaused);
        eventBus.Unsubscribe<OnGameUnpaused>(OnGameUnpaused);
        eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
        eventBus.Unsubscribe<OnPlayerHeal>(OnPlayerHeal);

        // Leaves the material at zero instead of at whatever fade value was current when the
        // object went away.
        customPostProcessing.SetFloat("HitEffect", 0f);
    }

    #endregion

    #region SHOCKWAVE

    public void StartShockWave(Vector3 position)
    {
        // Restarting from 0 reopens the growth branch in FixedUpdate, and a call during a running
        // wave restarts that wave at the new position.
        shockwaveCurrentPoint = 0f;
        shockWavePosition = position;
        Shader.SetGlobalFloat("Schockwave_Enabled", 1f);
    }

    #endregion

    #region NEGATIVE VISION

    public void SetNegativeFilter(float newValue)
    {
        negativeFilterValue = newValue;
    }

    private void CheckNegativeFilter()
    {
        // The material is written only while the value is fading. While it is zero, a value set by
        // SetHitEffect is not overwritten.
        if (negativeFilterValue > 0f)
        {
            negativeFilterValue -= Time.deltaTime * 4f;
            if (negativeFilterValue <= 0f)
                negativeFilterValue = 0f;

            customPostProcessing.SetFloat("HitEffect", negativeFilterValue);
        }
    }

    public void SetHitEffect()
    {
        customPostProcessing.SetFloat("HitEffect", 1f);
    }

    #endregion

    #region FEEDBACKS

    public void PlayFeedbackByName(string name)
    {
        foreach (FeedbackObject feedObj in feedbacksList)
        {
            // Names are matched exactly and only the first match runs. Duplicate names after it
            // are ignored, and a missing name does nothing.
            if (feedObj.name == name)
            {
                // Stopping first makes a feedback that is already playing restart from its
                // beginning.
                feedObj.feedback?.StopFeedbacks();
                feedObj.feedback?.PlayFeedbacks();
                return;
            }
        }
    }

    public void StopFeedbackByName(string name)
    {
        foreach (FeedbackObject feedObj in feedbacksList)
            if (feedObj.name == name)
            {
                feedObj.feedback?.StopFeedbacks();
                return;
            }
    }

    /// <summary>
    /// The values are written into the shared shake feedback and stay there, so any later play of
    /// "CameraShake" uses the last values passed here. This needs a list entry with that exact
    /// name.
    /// </summary>
    public void ShakeCamera(float duration = 0.1f, float strength = 0.2f, float frequency = 40f)
    {
        feedbackCameraShake.CameraShakeProperties.Duration = duration;
        feedbackCameraShake.CameraShakeProperties.Amplitude = strength;
        feedbackCameraShake.CameraShakeProperties.Frequency = frequency;
        PlayFeedbackByName("CameraShake");
    }

    public void StopAllFeedbacks()
    {
        foreach (FeedbackObject feedObj in feedbacksList)
            feedObj.feedback?.StopFeedbacks();
    }

    #endregion

    #region EVENTS

    // PLAYER

    private void OnPlayerDamageReceived(OnPlayerDamageReceived eventData)
    {
        // Do not call for tick damage
        if (eventData.DamageSource.GetHitType() != HitType.Tick)
            PlayFeedbackByName("PlayerHit");

        // Negative Vision
        if (eventData.Player.GetCurrentHealth() > 0f)
            SetNegativeFilter(1f);

        // Low Hp
        if (eventData.Player.GetCurrentHealth() <= lowHpThreshold)
            PlayFeedbackByName("LowHp");
    }

    private void OnRunCompleted(OnRunCompleted eventData)
    {
        // On death the tint goes to full. Setting the filter to 0 afterwards stops the fade step
        // from touching the material, so the full tint stays on screen.
        if (eventData.PlayerIsDead)
        {
            SetHitEffect();
        }
        SetNegativeFilter(0f);
    }

    private void OnPlayerHeal(OnPlayerHeal eventData)
    {
        // A heal that leaves health at 25 or below keeps the LowHp feedback running.
        if (eventData.NewHealth > lowHpThreshold)
            StopFeedbackByName("LowHp");
    }

    // ENEMY

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Listeners must handle a null damage source, because the event does not guarantee one.
        // Tick damage never shakes the camera.
        if (eventData.DamageSource != null && eventData.DamageSource.GetHitType() != HitType.Tick)
            ShakeCamera(0.13f, 0.2f, 50f);
    }

    // GAME

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        PlayFeedbackByName("LastEnemyKill");
    }

    private void OnGamePaused(OnGamePaused eventData)
    {
        // Sets the feedbacks time scale to 0 while paused. The unpause handler sends the same call
        // with 1 to restore normal time.
        MMTimeScaleEvent.Trigger(MoreMountains.Feedbacks.MMTimeScaleMethods.For, 0f, 1f, false, 1f, true);
    }

    private void OnGameUnpaused(OnGameUnpaused eventData)
    {
        MMTimeScaleEvent.Trigger(MoreMountains.Feedbacks.MMTimeScaleMethods.For, 1f, 1f, false, 1f, true);
    }

    #endregion

    #region BULLET COLORS

    public Color GetDeflectableBulletColor()
    {
        return deflectableNormal;
    }

    public Color GetDeflectableBulletEmissive()
    {
        return deflectableEmissive;
    }

    public Color GetNonDeflectableBulletColor()
    {
        return nonDeflectableNormal;
    }

    public Color GetNonDeflectableBulletEmissive()
    {
        return nonDeflectableEmissive;
    }

    #endregion
}
