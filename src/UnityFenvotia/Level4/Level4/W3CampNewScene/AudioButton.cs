/*
 * Plays UI sounds on buttons through the soundtrack manager. Pointer hover and selection play the
 * hover sound, and click and submit play the press sound, so mouse and keyboard or gamepad input
 * sound the same.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.EventSystems;

public class AudioButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, ISubmitHandler, ISelectHandler
{
    [SerializeField] private string soundName = "default";
    [SerializeField] private string hoverName = "hover";
    
    private SoundtrackManager soundtrackManager;


    private void Awake()
    {
        // Cached once in Awake; every handler relies on AppController being ready by then.
        soundtrackManager = AppController.Instance.GetSoundtrackManager();
    }
    
    private void PlaySound(string name)
    {
        soundtrackManager.PlayUISound(name);
    }

    public void OnPointerEnter(PointerEventData data)
    {
        PlaySound(hoverName);
    }
    
    public void OnPointerClick (PointerEventData data) 
    {
        PlaySound(soundName);
    }

    public void OnSelect(BaseEventData data)
    {
        PlaySound(hoverName);
    }

    public void OnSubmit(BaseEventData data)
    {
        PlaySound(soundName);
    }
}
