/*
 * Chooses and runs one cutscene when the scene starts, based on the progression state read in
 * Start. The initial and tutorial cutscenes play an animation, reveal a localized message, wait
 * until the reveal ends plus 2 s, then load the next scene with the same character. The end
 * cutscene plays the theme, fades it up, and starts the credits after a real-time delay. When the
 * credits start fading, the theme is faded out and the handler unsubscribes itself. DisplayMessage
 * is a separate entry point that plays a sound, changes the button material, and starts the
 * message feedback together with the talking sound.
 */
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using System.Collections;
using UnityEngine;

public class CutscenesManager : MonoBehaviour
{
    #region REFERENCES

    private ProgressionManager progression;

    [SerializeField] private Credits credits;
    [SerializeField] private AudioSource theme;

    [SerializeField] private Animator anim;

    [SerializeField] private Material green;
    [SerializeField] private MeshRenderer buttonColor;

    [Header("MESSAGE")]
    [SerializeField] private Localization.LocalizeTM messageText;
    [SerializeField] private MMFeedbacks displayMessageFeedback;
    [SerializeField] private MMFeedbackTMPTextReveal textRevealMessage;

    #endregion

    #region INITIALIZE


    private void Start()
    {
        // This must be set before LoadCutscene, which reads the stage and run state from it.
        progression = AppController.Instance.GetProgressionManager();

        LoadCutscene();
    }

    // Loads specific cutscene based on game conditions
    private void LoadCutscene()
    {
        // First time cutscene
        if (progression.GetGameStage() == GameStage.Zero)
            StartCoroutine(StartInitialCutscene());

        // Beginning (tutorial) cutscene
        else if (progression.GetCurrentRunCompleted() && progression.GetCurrentStageCompleted() == GameStage.Zero)
            StartCoroutine(StartTutorialCutscene());

        // Ending cutscene
        else if (progression.GetCurrentRunCompleted() && progression.GetCurrentStageCompleted() == GameStage.One)
            StartEndCutscene();
    }

    #endregion

    #region INITIAL

    public IEnumerator StartInitialCutscene()
    {
        // Layer -1 with normalized time 0 restarts the state from its first frame, even if it is
        // already playing.
        anim.Play("Initial", -1, 0f);

        SetMessage("cutsceneMessage_initial");
        // Polls once per frame until the text reveal reports that it has finished.
        while (!textRevealMessage.IsFinished())
            yield return null;

        yield return new WaitForSeconds(2f);
        AppController.Instance.SetSceneCharacter(CharacterType.Eradicator, 0);
        // The initial cutscene leads into a run, while the tutorial one goes to the hub.
        AppController.Instance.Load(Scene.Run, false);
    }

    #endregion

    #region TUTORIAL

    public IEnumerator StartTutorialCutscene()
    {
        anim.Play("Tutorial", -1, 0f);

        SetMessage("cutsceneMessage_tutorial");
        while (!textRevealMessage.IsFinished())
            yield return null;

        yield return new WaitForSeconds(2f);
        AppController.Instance.SetSceneCharacter(CharacterType.Eradicator, 0);
        AppController.Instance.Load(Scene.Hub, false);
    }

    #endregion

    #region END

    /// <summary>
    /// Runs immediately rather than as a coroutine, and it starts the credits coroutine itself.
    /// </summary>
    public void StartEndCutscene()
    {
        anim.Play("End", -1, 0f);
        SetMessage("cutsceneMessage_end");

        PlayTheme();
        StartCoroutine(StartCredits());
    }

    #endregion

    #region MESSAGE

    /// <summary>
    /// Resolves the localization key to text and hands that text to the reveal feedback. It then
    /// empties the label's own text.
    /// </summary>
    private void SetMessage(string message)
    {
        messageText.SetLocalizationKey(message);
        textRevealMessage.AddNewText(messageText.GetText());
        messageText.OverrideText("");
    }

    /// <summary>
    /// Plays one sound at the start, then each frame reads the character at the current reveal
    /// position. Each "&lt;br&gt;" is replaced by a single "$" first. The sound plays when the
    /// position first lands on a "$" and not again while it stays there. For example,
    /// "A&lt;br&gt;B" becomes "A$B", so when the reveal index is 1 the sound plays once.
    /// </summary>
    private IEnumerator PlayTalkingSound()
    {
        // Play talking sound
        AppController.Instance.GetSoundtrackManager().PlayDialogSound("deflectorAi");

        // Wait for a character change to play the sound
        string newText = textRevealMessage.TargetTMPText.text.Replace("<br>", "$");

        bool canPlaySound = true;

        while (!textRevealMessage.IsFinished())
        {
            char c = newText[textRevealMessage.TargetTMPText.maxVisibleCharacters];

            if (c == '$' && canPlaySound)
                AppController.Instance.GetSoundtrackManager().PlayDialogSound("deflectorAi");

            if (c == '$')
                canPlaySound = false;
            else
                canPlaySound = true;

            yield return null;
        }
    }

    public void DisplayMessage()
    {
        StartCoroutine(DisplayMessageCoroutine());
    }

    /// <summary>
    /// Plays the console sound and turns the button green at once. The message feedback and the
    /// talking sound start after a 0.5 s wait.
    /// </summary>
    private IEnumerator DisplayMessageCoroutine()
    {
        // Play sound
        AppController.Instance.GetSoundtrackManager().PlayUISound("consoleOpen");

        // Change button
        buttonColor.material = green;

        // Start message
        yield return new WaitForSeconds(0.5f);
        displayMessageFeedback.PlayFeedbacks();
        StartCoroutine(PlayTalkingSound());
    }

    #endregion

    #region THEME

    public void PlayTheme()
    {
        theme.Play();
        // Fades from the current volume to 0.4 over 4 s.
        FadeThemeVolume(4f, 0.4f);
    }

    public void SetThemeVolume(float volume)
    {
        theme.volume = volume;
    }

    public void FadeThemeVolume(float duration, float targetVolume)
    {
        StartCoroutine(FadeThemeVolumeCoroutine(duration, targetVolume));
    }

    /// <summary>
    /// Moves the volume linearly from its starting value by the full difference. For example, going
    /// from 0.1 to 0.4 over 4 s, the step is 0.3, so at the 2 s mark the volume is 0.25. If the
    /// volume already equals the target, or the duration is 0 or less, nothing changes.
    /// </summary>
    private IEnumerator FadeThemeVolumeCoroutine(float duration, float targetVolume)
    {
        if (targetVolume != theme.volume)
        {
            float timer = duration;
            float inc = Mathf.Abs(targetVolume - theme.volume);
            float initVolume = theme.volume;

            while (timer > 0f)
            {
                timer -= Time.deltaTime;

                // The direction is fixed from the starting volume, so a fade down subtracts the
                // difference and a fade up adds it.
                if (targetVolume < initVolume)
                    theme.volume = initVolume - (inc * (1f - (timer / duration)));
                else
                    theme.volume = initVolume + (inc * (1f - (timer / duration)));

                yield return null;
            }
        }
    }

    #endregion

    #region CREDITS

    /// <summary>
    /// A real-time wait, so a time scale of 0 does not hold back the credits.
    /// </summary>
    private IEnumerator StartCredits()
    {
        // Wait for animation and say bye bye
        yield return new WaitForSecondsRealtime(25.7f);

        // Update theme volume
        SetThemeVolume(1f);

        // Credits
        credits.StartCredits();
        // Subscribes only once the credits have started. The handler removes itself, so it reacts
        // to one fading event only.
        AppController.Instance.GetEventManager().Subscribe<OnCreditsStartFading>(OnCreditsFinished);
    }

    private void OnCreditsFinished(OnCreditsStartFading eventData)
    {
        FadeThemeVolume(eventData.FadeDuration, 0f);

        AppController.Instance.GetEventManager().Unsubscribe<OnCreditsStartFading>(OnCreditsFinished);
    }

    #endregion
}
