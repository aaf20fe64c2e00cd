/*
 * Shows a delayed pop-up for one altered-state counter. ShowAlteredStateCounterInformation turns
 * on the panel for the given effect, fills three bonus lines from localization keys, dims the
 * lines the tier has not reached, then starts ShowPanel. After a 0.2 real-time second wait,
 * ShowPanel makes the pop-up visible beside the stored screen point.
 * HideAlteredStateCounterInformation cancels a pending ShowPanel and hides everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Localization;

public class AlteredStateCounterPopUp : MonoBehaviour
{
    //components
    private RectTransform rectTransform;
    /// <summary>
    /// Screen point from the last show call, read by ShowPanel only after its delay.
    /// </summary>
    private Vector3 position;
    private CanvasGroup canvasGroup;
    
    [Serializable]
    private struct EffectGroup {
        public CanvasGroup canvasGroup;
        public LocalizeTM effectText;
    }

    [SerializeField] private Canvas mainCanvas;
    [SerializeField] private List<GameObject> alteredStateInfoPanels;
    [SerializeField] private List<EffectGroup> bonus;

    // Start is called before the first frame update
    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        rectTransform = GetComponent<RectTransform>();
    }

    public void ShowAlteredStateCounterInformation(Effect alteredState, int tier, Vector2 position)
    {
        this.position = (Vector3)position;

        string alteredStateKey = "";

        // Every panel is switched off first so that only the matching one stays on; effects
        // outside the four cases leave all panels hidden.
        foreach (var alteredStateGO in alteredStateInfoPanels)
        {
            alteredStateGO.SetActive(false);
        }

        switch (alteredState)
        {
            case Effect.Purify:
                alteredStateInfoPanels[0].SetActive(true);
                alteredStateKey = "alteredStateBonus_poison_";
                break;
            case Effect.Weakness:
                alteredStateInfoPanels[1].SetActive(true);
                alteredStateKey = "alteredStateBonus_weakness_";
                break;
            case Effect.Volatile:
                alteredStateInfoPanels[2].SetActive(true);
                alteredStateKey = "alteredStateBonus_volatile_";
                break;
            case Effect.Freeze:
                alteredStateInfoPanels[3].SetActive(true);
                alteredStateKey = "alteredStateBonus_freeze_";
                break;
        };

        for (int i = 0; i < 3; i++)
        {
            bonus[i].effectText.SetLocalizationKey(alteredStateKey + i.ToString());
            if (i < tier) {
                bonus[i].canvasGroup.alpha = 1f;
            }
            else {
                bonus[i].canvasGroup.alpha = 0.3f;
            }
            
        }

        StartCoroutine(ShowPanel());
    }

    private IEnumerator ShowPanel()
    {
        yield return new WaitForSecondsRealtime(0.2f);

        // A point left of screen centre puts the pop-up 50 px to its right, otherwise its width
        // times scaleFactor plus 50 to the left. A point below centre lifts it by its scaled
        // height plus 50, otherwise it drops 50.
        canvasGroup.alpha = 1f;

        //update to new position
        float scale = mainCanvas.scaleFactor;

        //calculate horizontal position
        float offsetX = position.x < Screen.width * 0.5f ? 50 : -rectTransform.sizeDelta.x * scale - 50;

        //calculate vertical position
        float offsetY = position.y < Screen.height * 0.5f ? rectTransform.sizeDelta.y * scale + 50 : -50;

        //set position to position of slot + offset
        transform.position = new Vector2(position.x + offsetX, position.y + offsetY);
    }

    public void HideAlteredStateCounterInformation()
    {
        // Without this, a ShowPanel still waiting would set alpha back to 1 after the hide.
        StopAllCoroutines();

        canvasGroup.alpha = 0f;

        foreach (var alteredStateGO in alteredStateInfoPanels)
        {
            alteredStateGO.SetActive(false);
        }
    }
}
