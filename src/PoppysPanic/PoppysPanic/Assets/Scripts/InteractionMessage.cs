/*
 * Shows or hides an interaction prompt by alpha, after passing the owner to the billboard and
 * setting the message's localization key.
 */
using UnityEngine;
using UnityEngine.UI;

public class InteractionMessage : MonoBehaviour
{

    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private GameObject owner;
    [SerializeField] private Localization.LocalizeTM message;

    [SerializeField] private Billboard billboard;
    // Start is called before the first frame update
    void Start()
    {

    }

    public void SetInteractionMessage(bool state , string customMessageKey, GameObject owner)
    {
        // Owner and key are set even when hiding.
        billboard.SetOwner(owner);
        message.SetLocalizationKey(customMessageKey);

        if (state)
        {
            canvasGroup.alpha = 1;
        }
        else
        {
            canvasGroup.alpha = 0;
        }
    }
}
