/*
 * Shows one quest's entry in an insight list: its localized title, the insight lines unlocked so
 * far and a completed mark. Start fetches the event bus and progression manager, subscribes to
 * run-completed, insight-acquired and quest-completed events and sets the title; the quest
 * handlers act only when the event's QuestId equals questId. The entry is shown or hidden through
 * alpha and LayoutElement.ignoreLayout, tracked by displayed, and subscriptions end when a run
 * completes or the object is destroyed.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InsightItem : MonoBehaviour
{
    private IEventBus eventBus;
    private ProgressionManager progressionManager;

    private bool displayed = false;
    private bool completed = false;

    [SerializeField] private int questId;

    [Header("REF")]
    [SerializeField] private GameObject completedText;
    [SerializeField] private Image completedFrame;
    [SerializeField] private GameObject newInsight;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private LayoutElement layoutElement;
    [SerializeField] private Localization.LocalizeTM questTitleKey;
    [SerializeField] private List<Localization.LocalizeTM> insights;

    // Start is called before the first frame update
    void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        progressionManager = AppController.Instance.GetProgressionManager();

        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Subscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Subscribe<OnQuestCompleted>(OnQuestCompleted);
        InitializeInsight();
    }

    public void SetInsightItem(bool state)
    {
        // Nothing changes when the entry is already in the requested state, so repeated calls are
        // harmless; hiding also drops it from layout so it takes no space.
        if (state && !displayed)
        {
            canvasGroup.alpha = 1;
            layoutElement.ignoreLayout = false;
            displayed = true;
            return;
        }
        else if (!state && displayed)
        {
            canvasGroup.alpha = 0;
            layoutElement.ignoreLayout = true;
            displayed = false;
            return;
        }
    }

    public void InitializeInsight()
    {
        questTitleKey.SetLocalizationKey($"quest_{questId}_title");
    }

    private void EnableInsight(int id, bool unlocked = true)
    {
        // id indexes insights, so an id outside the list throws. The line's parent is activated
        // either way; a locked insight shows "???" instead of the text under
        // quest_{questId}_insight_{id}.
        insights[id].transform.parent.gameObject.SetActive(true);

        if (unlocked)
        {
            insights[id].SetLocalizationKey($"quest_{questId}_insight_{id}");
            SetInsightItem(true);
        }
        else
        {
            insights[id].OverrideText($"???");
        }
    }

    private void SetCompleted()
    {
        completed = true;
        completedText.SetActive(true);
        // Alpha 31 of 255 gives the frame a faint tint.
        completedFrame.color = new Color32(0, 255, 136, 31);
    }

    public void OnInsightAcquired(OnInsightAcquired eventData)
    {
        if (eventData.QuestId == questId)
        {
            EnableInsight(eventData.InsightId);
            SetInsightItem(true);
        }
    }

    public void OnQuestCompleted(OnQuestCompleted eventData)
    {
        if(eventData.QuestId == questId)
        {
            SetCompleted();
            SetInsightItem(true);
        }
    }

    public void OnRunCompleted(OnRunCompleted eventData)
    {
        // After a run ends this item stops reacting to quest events; OnDestroy covers objects
        // destroyed before that.
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Unsubscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Unsubscribe<OnQuestCompleted>(OnQuestCompleted);
    }

    private void OnDestroy()
    {
        if (eventBus == null)
            return;

        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Unsubscribe<OnInsightAcquired>(OnInsightAcquired);
        eventBus.Unsubscribe<OnQuestCompleted>(OnQuestCompleted);
    }
}
