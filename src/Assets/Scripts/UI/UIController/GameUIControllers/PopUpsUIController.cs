/*
 * Shows the HUD pop-ups for a run: the world-enter banner, item gained or removed notices, anomaly
 * panels and alerts, reward, node-type and mutation info panels, the insight marker and timed
 * deflector AI messages. Most panels are simple show or hide setters. The timed ones run as
 * coroutines on this component, and the deflector coroutine is kept so a newer message can cut off
 * an older one. In Start the component subscribes to insight and run-completed events on the app
 * event bus. It unsubscribes both when the run completes and again in OnDestroy.
 */
using Dorradex.Managers;
using Localization;
using MoreMountains.Feedbacks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopUpsUIController : MonoBehaviour
{
    public enum QuestPopUpType
    {
        Alteration,
        Character,
        NPC
    }

    private IEventBus eventBus;

    [SerializeField] private CanvasGroup worldEnterPopUp;
    [SerializeField] private Animator worldEnterPopUpAnim;
    [SerializeField] private LocalizeTM worldEnterText;
    [SerializeField] private List<Image> coloringAssets;

    [Header("ITEM POP UP")]
    [SerializeField] private CanvasGroup itemPopUp;
    [SerializeField] private Image itemPopUpImage;
    [SerializeField] private GameObject itemReceivedPopUp;
    [SerializeField] private GameObject itemRemovedPopUp;
    [SerializeField] private LocalizeTM itemPopUpKey;

    [SerializeField]
    private List<AnomalyPopUp> anomalyPopUps;

    [SerializeField]
    private List<AnomalyPopUp> anomalyAlerts;

    [Header("REWARD POP UP")]
    [SerializeField] private Billboard rewardInfoPopUp;
    [SerializeField] private LocalizeTM rewardTitle;
    [SerializeField] private LocalizeTM rewardDesc;

    [Header("INSIGHTS")]
    [SerializeField] private GameObject insightPopUp;

    [Header("DEFLECTOR AI")]
    [SerializeField] private CanvasGroup deflectorAIPopUp;
    [SerializeField] private Image deflectorAIImage;
    [SerializeField] private LocalizeTM deflectorAImessage;
    [SerializeField] private MMFeedbacks revealFeedback;
    [SerializeField] private MMFeedbackTMPTextReveal textRevealFeedback;

    /// <summary>
    /// Holds the running deflector message so that ShowDeflectorAIPopUp can stop it before starting
    /// the next one.
    /// </summary>
    private Coroutine deflectorAIcoroutine;

    [Header("NODE POP UP")]
    [SerializeField] private GameObject nodeTypePopUp;
    [SerializeField] private GameObject virusMessage;
    [SerializeField] private LocalizeTM nodeTypeTitle;
    [SerializeField] private LocalizeTM nodeTypeDescription;
    [SerializeField] private Image nodeTypeImage;

    [SerializeField] private CanvasGroup mutationInfoCanvas;
    [SerializeField] private LocalizeTM mutationTitle;
    [SerializeField] private LocalizeTM mutationDesc;
    [SerializeField] private SkillSlot skillSlot;

    private void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }

    public void ShowWorldEnterPopUp(World worldType, float delay = 1f, float idleTime = 2f, float endTime = 1f)
    {
        Color color = Color.white;

        // In Standard mode the world decides the localization key and tint. Dust sets no key, so
        // the banner keeps its previous text. Training, None and Dust stay white. Survival keeps
        // white with its own title, BossRush uses its own title and tint, and any other mode
        // leaves the text unchanged.
        if (AppController.Instance.GetGameMode() == GameMode.Standard)
        {
            switch (worldType)
            {
                case World.Dust:
                    break;
                case World.Blood:
                    worldEnterText.SetLocalizationKey("world_blood");
                    color = new Color(1f, 0f, 0.4f, 1f);
                    break;
                case World.Poison:
                    worldEnterText.SetLocalizationKey("world_toxic");
                    color = new Color(0f, 1f, 0.5f, 1f);
                    break;
                case World.Laser:
                    worldEnterText.SetLocalizationKey("world_laser");
                    color = new Color(0, 0.65f, 1, 1);
                    break;
                case World.Nest:
                    worldEnterText.SetLocalizationKey("world_hive");
                    color = new Color(1f, 0.3f, 0f, 1f);
                    break;
                case World.Training:
                    worldEnterText.SetLocalizationKey("world_training");
                    break;
                case World.None:
                    worldEnterText.SetLocalizationKey("survivalMode_nexus");
                    break;
                case World.Final:
                    worldEnterText.SetLocalizationKey("world_virus");
                    color = new Color(0.9f, 0f, 1f, 1f);
                    break;
            }
        }
        else if (AppController.Instance.GetGameMode() == GameMode.Survival)
        {
            worldEnterText.SetLocalizationKey("enterRun_survial_title");
        }
        else if (AppController.Instance.GetGameMode() == GameMode.BossRush)
        {
            worldEnterText.SetLocalizationKey("enterRun_bossRush_title");
            color = new Color(1f, 0f, 0.4f, 1f);
        }

        // Every image in coloringAssets gets the chosen tint, which is white unless a case above
        // changed it.
        foreach (Image asset in coloringAssets)
        {
            asset.color = color;
        }

        StartCoroutine(DisplayPopUp(worldEnterPopUp, worldEnterPopUpAnim, delay, idleTime, endTime));
    }

    /// <summary>
    /// This is the banner timeline. With the defaults 1, 2 and 1, the banner appears at 1 s, starts
    /// Hide at 3 s and is made transparent at 4 s. The animator is enabled only while the banner is
    /// shown.
    /// </summary>
    public IEnumerator DisplayPopUp(CanvasGroup targetPopUp, Animator targetAnimator, float delay, float idleTime, float endTime)
    {
        yield return new WaitForSeconds(delay);

        targetPopUp.alpha = 1;
        targetAnimator.enabled = true;

        targetAnimator.Play("Show", -1, 0);
        yield return new WaitForSeconds(idleTime);

        targetAnimator.Play("Hide", -1, 0);
        yield return new WaitForSeconds(endTime);

        targetPopUp.alpha = 0;
        targetAnimator.enabled = false;
    }

    public void ChangeItemPopUp(Sprite newImage, string newKey, bool removed)
    {
        itemPopUpImage.sprite = newImage;
        itemPopUpKey.SetLocalizationKey(newKey);
        itemRemovedPopUp.SetActive(removed);
        itemReceivedPopUp.SetActive(!removed);

        // Each call starts its own coroutine. The removed and received headers are mutually
        // exclusive.
        StartCoroutine(ItemPopUp());
    }

    private IEnumerator ItemPopUp()
    {
        // FadeScreen is not awaited, so the 2-second hold starts when the fade-in begins, not when
        // it ends.
        AppController.Instance.FadeScreen(itemPopUp, 1, 0.5f);

        yield return new WaitForSeconds(2f);

        AppController.Instance.FadeScreen(itemPopUp, 0, 0.5f);
    }

    /// <summary>
    /// The loop uses the same index i for handicapData, anomalyPopUps and anomalyAlerts, so both
    /// lists need at least handicapData.Count entries. Each pop-up is only faded in here and is
    /// faded out in DeactivateAnomalyPopUp. Each alert gets both a fade to 1 and a fade to 0, with
    /// fourth arguments 0.5 and 2.
    /// </summary>
    public void ActivateAnomalyPopUp(List<HandicapData> handicapData)
    {
        for (int i = 0; i < handicapData.Count; i++)
        {
            AppController.Instance.FadeScreen(anomalyPopUps[i].canvasGroup, 1, 0.5f, 1f);
            anomalyPopUps[i].title.SetLocalizationKey("anomaly_" + handicapData[i].id + "_name");
            anomalyPopUps[i].desc.SetLocalizationKey("anomaly_" + handicapData[i].id + "_desc");
            anomalyPopUps[i].desc.UpdateColor();

            AppController.Instance.FadeScreen(anomalyAlerts[i].canvasGroup, 1, 0.3f, 0.5f);
            AppController.Instance.FadeScreen(anomalyAlerts[i].canvasGroup, 0, 0.5f, 2f);
            anomalyAlerts[i].desc.SetLocalizationKey("anomaly_" + handicapData[i].id + "_desc");
            anomalyAlerts[i].desc.UpdateColor();
        }
    }

    public void DeactivateAnomalyPopUp()
    {
        // Fades every pop-up in the list, not just the ones that ActivateAnomalyPopUp used.
        for (int i = 0; i < anomalyPopUps.Count; i++)
        {
            AppController.Instance.FadeScreen(anomalyPopUps[i].canvasGroup, 0, 0.5f);
        }
    }

    public void SetMutationInfoPopUp(bool state, SkillObject skillObject = null)
    {
        // The slot is blanked on every call. When state is true, skillObject must be non-null,
        // because it is dereferenced straight away.
        mutationInfoCanvas.alpha = state ? 1 : 0;
        skillSlot.InitializeBlankSlot();

        if (!state)
        {
            return;
        }

        skillObject.SetNameToLocalizedText(mutationTitle);
        skillObject.SetDescLocalizedText(mutationDesc);
        mutationTitle.GetTMP().color = skillObject.skillSO.GetSkillColor();

        skillSlot.InitializeSkillSlot(skillObject);
    }

    public void SetRewardInfoPopUp(bool state, RewardItemType type = RewardItemType.Cells, GameObject owner = null, float xOffset = 0f, float yOffset = 0f)
    {
        // Offset and owner are applied before the state check, so they are also updated when the
        // panel is hidden.
        rewardInfoPopUp.SetOffset(new Vector2(xOffset, yOffset));
        rewardInfoPopUp.SetOwner(owner);
        rewardInfoPopUp.gameObject.SetActive(state);

        if (!state)
        {
            return;
        }

        RewardData data = RunManager.Instance.GetRewardsLibrary().ReturnReward(type);

        rewardTitle.SetLocalizationKey(data.nameKey);
        rewardDesc.SetLocalizationKey(data.descriptionKey);
    }

    public void SetInsightPopUp(bool state)
    {
        insightPopUp.SetActive(state);
    }

    public void ShowDeflectorAIPopUp(string messageKey, Sprite newSprite)
    {
        if(deflectorAIcoroutine != null)
        {
            StopCoroutine(deflectorAIcoroutine);
        }

        // The previous coroutine and the reveal feedback are both stopped, so a new message
        // replaces one that is still revealing instead of overlapping it.
        revealFeedback.StopFeedbacks();

        deflectorAImessage.SetLocalizationKey(messageKey);
        deflectorAIImage.sprite = newSprite;

        deflectorAIcoroutine = StartCoroutine(RevealDeflectorAIPopUp());
    }

    private IEnumerator RevealDeflectorAIPopUp()
    {
        deflectorAIPopUp.alpha = 1;

        // The reveal text is read back from the localized field after its key was set in
        // ShowDeflectorAIPopUp. The panel then stays visible for the feedback's total duration
        // plus 1 second.
        textRevealFeedback.NewText = deflectorAImessage.GetText();
        revealFeedback.PlayFeedbacks();
        yield return new WaitForSeconds(revealFeedback.TotalDuration + 1f);

        deflectorAIPopUp.alpha = 0;
    }

    public void SetNodeTypePopUp(bool state, bool hasAnomaly = false, RoomType type = RoomType.Cells)
    {
        // None and Initial rooms are ignored completely. A false state for them does not hide the
        // panel either.
        if (type == RoomType.None || type == RoomType.Initial)
        {
            return;
        }

        nodeTypePopUp.SetActive(state);

        if (!state)
        {
            return;
        }

        TreeNodeTypeData typeData = RunManager.Instance.GetTreeMapNodeLibrary().ReturnTreeNodeTypeData(type);

        virusMessage.SetActive(hasAnomaly);

        nodeTypeTitle.SetLocalizationKey(typeData.nameKey);
        nodeTypeDescription.SetLocalizationKey(typeData.descriptionKey);
        nodeTypeImage.sprite = typeData.nodeImage;
    }

    public void OnInsightAcquired(OnInsightAcquired eventData)
    {
        SetInsightPopUp(true);
    }

    public void OnRunCompleted(OnRunCompleted eventData)
    {
        // Unsubscribing here stops insight pop-ups for the rest of the run. OnDestroy then
        // unsubscribes the same handlers again.
        eventBus.Unsubscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }

    /// <summary>
    /// Serializable so that both anomaly lists can be filled in the inspector.
    /// </summary>
    [System.Serializable]
    private struct AnomalyPopUp
    {
        public CanvasGroup canvasGroup;
        public LocalizeTM title;
        public LocalizeTM desc;
    }
}
