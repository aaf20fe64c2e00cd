/*
 * Shows one enemy's health bar and the damage numbers from its hits. Awake moves the object under
 * the HUD root. InitEnemyBar binds the owner, colours the bar by difficulty and widens it with max
 * health. UpdateHud starts coroutines that step the bar images toward the current health fraction
 * and batches hits per damage family over 0.1 s into one number shown through the particle
 * manager. RemoveHud hides the bar and destroys it a second later.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnemyHud : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private bool hideHealthBar;
    [SerializeField] private bool hideDamageNum;
    [SerializeField] private float numOffset;
    [SerializeField] private Billboard billboard;
    [SerializeField] private Image healthBar;
    [SerializeField] private Image healthBarColor;
    [SerializeField] private Image healthBarDelay;
    [SerializeField] private GameObject damageNumPrefab;
    [SerializeField] private Color normalColor;
    [SerializeField] private Color eliteColor;
    [SerializeField] private Color championColor;
    [SerializeField] private List<AlteredStateInfo> alteredStates;

    private RectTransform rectTransform;
    private ParticleManager particleManager;
    private DamageNumber[] damageReceivedNums;
    private EnemyBehaviour owner;
    /// <summary>
    /// Holds the delay-bar coroutine so a new hit can stop it and restart its 0.5 s wait.
    /// </summary>
    private Coroutine barDelay;
    /// <summary>
    /// Four running totals by family, indexed Damage 0, Deflect 1, Support 2 and other 3, each
    /// summed over a 0.1 s window.
    /// </summary>
    private int[] totalDamages;
    private const float BaseHpValue = 800f;
    private const float WidthAdjustmentPower = 0.7f;
    private const float BaseWidth = 120f;
    private const float MaxWidth = 500f;

    private void Awake()
    {
        totalDamages = new int[4];
        rectTransform = GetComponent<RectTransform>();
        transform.SetParent(RunManager.Instance.GetUIManager().GetHudUI().GetEnemyHudRoot());
        particleManager = RunManager.Instance.GetParticleManager();
    }
    public void InitEnemyBar(EnemyBehaviour enemy)
    {
        owner = enemy;
        billboard.SetOwner(owner.gameObject);

        if (owner == null || hideHealthBar || canvasGroup == null)
        {
            return;
        }

        EnableHud(true);

        if (owner.IsElite())
        {
            healthBarColor.color = eliteColor;
        }
        else if (owner.IsChampion())
        {
            healthBarColor.color = championColor;
        }
        else
        {
            healthBarColor.color = normalColor;
        }

        // Max health 800 gives the base width 120, 1600 gives 120 + 1*120*0.7 = 204 and 400 gives
        // 78; the cap of 500 is reached near 4420.
        var width = BaseWidth + ((enemy.GetMaxHealth() / BaseHpValue) - 1) * BaseWidth * WidthAdjustmentPower; // maxHealth = 800 for base health
        if (width > MaxWidth)
        {
            width = MaxWidth;
        }
        rectTransform.sizeDelta = new(width, 12.5f);

        for (int i = 0; i < alteredStates.Count; i++)
        {
            alteredStates[i].gameObject.SetActive(false);
        }

        // Cancels drains and numbers left from a previous owner before snapping both bars to
        // current health.
        StopAllCoroutines();
        UpdateHud();
    }
    public void RemoveHud()
    {
        EnableHud(false);
        StartCoroutine(AutoDestroy());
    }
    private IEnumerator AutoDestroy()
    {
        yield return new WaitForSeconds(1);
        Destroy(gameObject);
    }
    public void EnableHud(bool state)
    {
        if (owner == null || hideHealthBar || canvasGroup == null)
        {
            return;
        }

        canvasGroup.alpha = state ? 1 : 0;
    }
    private void UpdateHud()
    {
        if (gameObject.activeSelf && !hideHealthBar)
        {
            healthBar.fillAmount = owner.GetCurrentHealth() / owner.GetMaxHealth();
            healthBarDelay.fillAmount = owner.GetCurrentHealth() / owner.GetMaxHealth();
        }
    }
    public void UpdateHud(float damageReceived, MutationFamily damageFamily)
    {
        if (gameObject.activeSelf)
        {
            if (damageReceived > 0)
            {
                if (!hideHealthBar)
                {
                    StartCoroutine(UpdateHealthBarDelay(healthBar, 0.2f, 0));
                    if (barDelay != null)
                    {
                        StopCoroutine(barDelay);
                    }
                    barDelay = StartCoroutine(UpdateHealthBarDelay(healthBarDelay, 0.1f, 0.5f));
                }

                if (!hideDamageNum)
                {
                    int id;
                    if (damageFamily == MutationFamily.Damage)
                    {
                        id = 0;
                    }
                    else if (damageFamily == MutationFamily.Deflect)
                    {
                        id = 1;
                    }
                    else if (damageFamily == MutationFamily.Support)
                    {
                        id = 2;
                    }
                    else
                    {
                        id = 3; // normal
                    }

                    // Only the first hit in a window starts the display coroutine; later hits just
                    // add. For example, hits of 30 and 45 within 0.1 s show one number, 75.
                    if (totalDamages[id] == 0)
                    {
                        StartCoroutine(DisplayDamageNumDelay(damageFamily, id, owner.GetLastHitPosition()));
                    }
                    // The int cast truncates, so 12.7 adds 12.
                    totalDamages[id] += (int)damageReceived;
                }
            }

            UpdateHud();
        }
    }
    private IEnumerator DisplayDamageNumDelay(MutationFamily damageFamily, int damageId, Vector3 pos)
    {
        yield return new WaitForSeconds(0.1f);
        particleManager.DisplayDamageNumber(damageFamily, totalDamages[damageId], pos, numOffset);
        // Clearing the total reopens the bucket for the next window.
        totalDamages[damageId] = 0;
    }
    /// <summary>
    /// Moves the fill at a constant rate so it arrives in duration seconds; for example, 0.8 to 0.5
    /// over 0.2 s runs at 1.5 per second. It only moves downward: if health rose, the loop does not
    /// run.
    /// </summary>
    private IEnumerator UpdateHealthBarDelay(Image slider, float duration, float delay)
    {
        yield return new WaitForSeconds(delay);

        float value = slider.fillAmount;
        float newValue = owner.GetCurrentHealth() / owner.GetMaxHealth();
        var currValue = value;

        var diff = value - newValue;
        var speed = diff / duration;

        while (currValue > newValue)
        {
            currValue -= speed * Time.deltaTime;
            if (currValue < newValue)
            {
                currValue = newValue;
            }

            slider.fillAmount = currValue;
            yield return null;
        }
    }
    /// <summary>
    /// Toggles every icon whose effect matches; nothing happens when the health bar is hidden.
    /// </summary>
    public void SetAlteredState(Effect effect, bool state)
    {
        if (!hideHealthBar)
        {
            for (int i = 0; i < alteredStates.Count; i++)
            {
                if (effect == alteredStates[i].effect)
                {
                    alteredStates[i].gameObject.SetActive(state);
                }
            }
        }
    }
}
