/*
 * Runs the hub scene. On start it decides whether to play a narrative dialog, let the player walk
 * freely or open character selection. It opens or blocks hub areas based on the progression
 * manager's narrative flags and run count. During character selection, Update reads the Menu map's
 * DPadMovement and cycles the camera and UI through characterSelector, wrapping at both ends;
 * SelectCharacter then hands control back to the player. Finished dialogs, received through the
 * event bus, advance the narrative by switching triggers and paths.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using System;

public class HubManager : MonoBehaviour
{
    private IEventBus eventBus;
    /// <summary>
    /// Each Awake sets this, so the most recent HubManager wins; Instance logs an error when it is
    /// null but still returns null.
    /// </summary>
    private static HubManager _Instance;

    [Header("HUB")]
    [SerializeField] private GameCamera cam;

    [SerializeField] private HubPlayer player;

    [SerializeField] private GameHubUIManager hubUI;

    private InputManager inputManager;

    [Header("CHARACTER SELECTION")]
    [SerializeField] private HubCharacterSelectorInteractable characterSelectorInteractable;

    [SerializeField] private List<HubCharacterSelector> characterSelector;

    private int charSelectorId = 0;
    /// <summary>
    /// A latch so that one D-pad push moves the selection by one step instead of one step per
    /// frame.
    /// </summary>
    private bool keyPressed = false;

    [Header("NARRATIVE")]
    [SerializeField] private bool skipNarrative;
    [SerializeField] private GameObject startRun;

    [SerializeField] private GameObject hubFirstDeathTrigger;
    [SerializeField] private GameObject hubUpgradesTrigger;
    [SerializeField] private GameObject hubCollectorTrigger;
    [SerializeField] private GameObject hubWorldResetTrigger;
    [SerializeField] private GameObject upgradesPath;
    [SerializeField] private GameObject upgradesBlock;

    [SerializeField] private GameObject collectorPath;
    [SerializeField] private GameObject collectorBlock;

    [SerializeField] private GameObject hunter;
    
    [SerializeField] private HubCharacterSelector slasherPod;

    [Header("Dialogs")]
    [SerializeField] private DialogSO hubSpecimensDialog;
    [SerializeField] private DialogSO proficiencyDialog;

    private ProgressionManager progression;
    private void Awake()
    {
        _Instance = this;
        inputManager = AppController.Instance.GetInputManager();
        eventBus = AppController.Instance.GetEventManager();
        // Subscribed in Awake and removed in OnDestroy, so dialogs that finish before Start are
        // still handled.
        eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);
    }

    public static HubManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                Debug.LogError("Attempting to access HubManager before it's been created.");
            }

            return _Instance;
        }
    }

    public HubPlayer GetPlayer()
    {
        return player;
    }

    public GameCamera GetCamera()
    {
        return cam;
    }

    public GameHubUIManager GetHubUIManager()
    {
        return hubUI;
    }

    void Start()
    {
        // Makes the hub player the point from which InteractionManager measures the distance to
        // interactables.
        AppController.Instance.GetInteractionManager().SetInteractionReferenceObject(player.gameObject);
        progression = AppController.Instance.GetProgressionManager();
        characterSelectorInteractable.DisableInteractiveObject();
        // Must run after progression is assigned, because StartActiveDialogs reads it.
        StartActiveDialogs();

        // The branches are tried in order. At GameStage.Two, the proficiency dialog plays if it
        // has not been shown. Otherwise, if the specimens dialog has not been shown, the player
        // moves freely with no character selection. Otherwise, with at least one run and Dialog9B
        // not yet shown, the specimens dialog plays. Otherwise character selection opens directly.
        if (!progression.IsNarrativeShown((int)Dialogs.Proficiency) && AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.Two)
        {
           hubUI.GetDialogUI().StartDialog(proficiencyDialog);
        } else if (!progression.IsNarrativeShown((int)Dialogs.HubSpecimensDialog))
        {
            AppController.Instance.GetInputManager().SwitchInputMap("Game", true);
            player.CanMove(true);
        } else if (!progression.IsNarrativeShown((int)Dialogs.Dialog9B) && progression.NumberOfRuns >= 1)
        {
            hubUI.GetDialogUI().StartDialog(hubSpecimensDialog);
        } else { 
            StartCharacterSelection();
        }
    }

    void Update()
    {
        if (hubUI.GetCharacterSelection().IsInCharacterSelection())
        {
            // A step needs the x axis beyond 0.8 in either direction, and only one step fires
            // until the latch clears.
            if(inputManager.GetInputMap("Menu").FindAction("DPadMovement").ReadValue<Vector2>().x < - 0.8f && !keyPressed)
            {
                ChangeCharacterSelected(charSelectorId-1);
            } else if (inputManager.GetInputMap("Menu").FindAction("DPadMovement").ReadValue<Vector2>().x > 0.8f && !keyPressed)
            {
                ChangeCharacterSelected(charSelectorId + 1);
            } else if (inputManager.GetInputMap("Menu").FindAction("DPadMovement").ReadValue<Vector2>().x == 0f){
                keyPressed = false;
            }
        }
    }

    private void OnDestroy()
    {
        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
        }
    }

    #region Public Functions
    public void StartCharacterSelection()
    {
        player.CanMove(false);

        // Initialises each selector and points charSelectorId at the one whose character matches
        // the scene character; if none match, the previous index (0 at first) is kept.
        for (int i = 0; i < characterSelector.Count; i++)
        {
            characterSelector[i].Init();
            if (characterSelector[i].GetCharacter() == AppController.Instance.GetSceneCharacter())
            {
                charSelectorId = i;
            }
        }

        // Indexes into the list, so at least one selector is required; this call passes 2f, while
        // cycling passes 3f.
        cam.SetNewWaypoint(characterSelector[charSelectorId].GetWaypoint(), 2f);
        hubUI.GetCharacterSelection().EnableScreen(0.1f);
    }

    private void ChangeCharacterSelected(int newId)
    {
        keyPressed = true;
        // Wraps one step past either end: with 3 selectors, -1 becomes 2 and 3 becomes 0.
        if (newId < 0)
        {
            newId = characterSelector.Count - 1;
        }
        if (newId >= characterSelector.Count)
        {
            newId = 0;
        }
        charSelectorId = newId;
        cam.SetNewWaypoint(characterSelector[newId].GetWaypoint(), 3f);
        hubUI.GetCharacterSelection().ChangeCharacter((int)characterSelector[newId].GetCharacter());
    }

    public void SelectCharacter()
    {
        cam.SetCameraType(CameraMode.Follow);
        player.CanMove(true);
        // Stores the character and skin reported by the hub player, not by the selected selector.
        AppController.Instance.SetSceneCharacter(player.GetCharacterType(), player.GetSkin());
        AppController.Instance.GetInputManager().SwitchInputMap("Game",true);
    }

    #endregion

    #region Private Functions
    private void StartActiveDialogs()
    {
        // When skipNarrative is set, every trigger, path, block and the hunter keep the state they
        // have in the scene.
        if (skipNarrative)
        {
            return;
        }
        // While the upgrades or collector dialog is unseen, a player with at least one run gets
        // the first-death trigger in place of startRun. Once both dialogs are seen, the reset
        // trigger appears from the second run on.
        if (!progression.IsNarrativeShown((int)Dialogs.HubUpgrades) || !progression.IsNarrativeShown((int)Dialogs.HubCollector))
        {
            if (progression.NumberOfRuns >= 1)
            {
                startRun.SetActive(false);
                hubFirstDeathTrigger.SetActive(true);
            }
        }
        else if(!progression.IsNarrativeShown((int)Dialogs.ResetProgress) && progression.NumberOfRuns >= 2)
        {
            hubWorldResetTrigger.SetActive(true);
        }

        // The upgrades path needs both dialogs to have been seen, the collector path only the
        // collector dialog; each block is the opposite of its path.
        bool isActive = progression.IsNarrativeShown((int)Dialogs.HubUpgrades) && progression.IsNarrativeShown((int)Dialogs.HubCollector);
        upgradesBlock.SetActive(!isActive);
        upgradesPath.SetActive(isActive);

        isActive = progression.IsNarrativeShown((int)Dialogs.HubCollector);
        collectorBlock.SetActive(!isActive);
        collectorPath.SetActive(isActive);

        hunter.SetActive(progression.GetChallenges().IsUnlocked(152));
    }
    #endregion
    private void OnDialogFinished(OnDialogFinished eventData)
    {
        // These are independent ifs, so every check runs for each finished dialog.
        if(eventData.Dialog.id == (int)Dialogs.HubUpgrades)
        {
            hubUpgradesTrigger.SetActive(true);
            upgradesBlock.SetActive(false);
            upgradesPath.SetActive(true);
        }

        if (eventData.Dialog.id == (int)Dialogs.HubCollector)
        {
            hubUpgradesTrigger.SetActive(false);
            hubCollectorTrigger.SetActive(true);
            collectorBlock.SetActive(false);
            collectorPath.SetActive(true);
        }

        if (eventData.Dialog.id == (int)Dialogs.HubSpecimensDialog2)
        {
            hubCollectorTrigger.SetActive(false);
            // Brings back startRun, which StartActiveDialogs may have hidden for the first-death
            // sequence.
            startRun.SetActive(true);
        }

        if (eventData.Dialog.id == (int)Dialogs.Dialog9B)
        {
            slasherPod.Init();
            slasherPod.PlayUnlockEffect();
        }

        // Compares dialog asset references, not ids, with the two dialogs that Start can open.
        if (eventData.Dialog == proficiencyDialog || eventData.Dialog == hubSpecimensDialog)
        {
            StartCharacterSelection();
        }
    }
}
