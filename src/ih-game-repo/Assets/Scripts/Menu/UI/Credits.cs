/*
 * Plays the credits as a chain of coroutines. StartCredits hides the backgrounds and fades each
 * slide in turn; the slide at rollSlidePos scrolls upward instead of waiting a fixed time.
 * Reaching that slide starts a key watcher and a blinking prompt. Any key, or the end of the
 * slides, runs EndCredits, which fades everything out, announces the fade, then returns to the
 * start menu or loads the death scene depending on the current scene. The creditsStartFading and
 * creditsEnded flags are the shared state that stop the watcher, the blink and the roll loops.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

public class Credits : UIScreen
{
    #region Private Vars

    /// <summary>
    /// Set once the key watcher has started, so RollCredits does not start a second watcher; reset
    /// at the start of every run.
    /// </summary>
    private bool skipEnabled;

    /// <summary>
    /// World position of the rolling slide, captured in Start and restored after each run so a
    /// replay scrolls from the same place.
    /// </summary>
    private Vector3 creditsInitPos;
    private bool creditsEnded;
    private Coroutine creditsCoroutine;
    private bool creditsStartFading;
    private const float CreditsFade = 2f;
    #endregion
    
    #region Inspector

    [SerializeField] private StartMenu startMenu;

    [Header("CREDITS")]
    [SerializeField] private ParticleSystem particles;
    [SerializeField] private CanvasGroup pressButton;
    [SerializeField] private float slideTime = 3;
    [SerializeField] private float finalSlideTime = 5;
    [SerializeField] private int rollSlidePos = 2;
    [SerializeField] private int rollSpeed = 10;

    [SerializeField] private System.Collections.Generic.List<GameObject> backgrounds;

    [SerializeField] private System.Collections.Generic.List<CanvasGroup> creditsSlides;
    #endregion

    protected void Start()
    {
        creditsInitPos = creditsSlides[rollSlidePos].gameObject.transform.position;
    }

    public void StartCredits()
    {
        creditsCoroutine = StartCoroutine(StartCreditsCoroutine());
    }
    private IEnumerator StartCreditsCoroutine()
    {
        creditsStartFading = false;
        skipEnabled = false;
        creditsEnded = false;
        particles.Play();
        
        foreach (var background in backgrounds)
        {
            background.SetActive(false);
        }

        //Start slides
        for (int i = 0; i < creditsSlides.Count; i++)
        {
            bool isRollingSlide = i == rollSlidePos;
            AppController.Instance.FadeScreen(creditsSlides[i], 1, .3f, 0, true);
            if (!isRollingSlide)
            {
                // Non-final slides hold for slideTime, fade out over .3s, then wait .4s so the
                // fade finishes before the next slide. The last slide stays visible for
                // finalSlideTime and is left for EndCredits to fade.
                if (i < creditsSlides.Count - 1)
                {
                    yield return new WaitForSeconds(slideTime);
                    AppController.Instance.FadeScreen(creditsSlides[i], 0, .3f, 0, true);
                    yield return new WaitForSeconds(.4f);
                }
                else
                {
                    yield return new WaitForSeconds(finalSlideTime);
                }
            }
            else
            {
                // Blocks this loop until the roll finishes or the credits are ended.
                yield return StartCoroutine(RollCredits());
            }
        }

        StartCoroutine(EndCredits());
    }

    private IEnumerator CheckKeyPressed()
    {
        skipEnabled = true;
        StartCoroutine(PressKeyBlink());
        while (!creditsStartFading)
        {
            // EndCredits sets creditsStartFading before its first yield, so after a key press this
            // loop exits on its next check and starts EndCredits only once.
            if (Input.anyKeyDown)
            {
                StartCoroutine(EndCredits());
            }

            yield return null;
        }
    }

    private IEnumerator RollCredits()
    {
        if (!skipEnabled)
        {
            StartCoroutine(CheckKeyPressed());
        }
        RectTransform rectTrans = creditsSlides[rollSlidePos].gameObject.GetComponent<RectTransform>();
        // The step is computed once from the frame time at the start of the roll, so it stays a
        // fixed per-frame step. For example, a height of 1080, rollSpeed 10 and deltaTime 0.016
        // give about 1.73 units per frame, whatever the later frame rate.
        float speed = Screen.height * rollSpeed * .01f * Time.deltaTime;
        float currY = 0;
        // Stops when the slide's bottom-left world corner, read before this frame's move, passes
        // the top of the screen, or when EndCredits sets creditsEnded.
        while (!creditsEnded && currY <= Screen.height)
        {
            Vector3[] corners = new Vector3[4];
            rectTrans.GetWorldCorners(corners);
            currY = corners[0].y;
            creditsSlides[rollSlidePos].transform.position += new Vector3(0, speed, 0);
            yield return null;
        }
    }

    private IEnumerator EndCredits()
    {
        creditsStartFading = true;

        foreach (var slide in creditsSlides)
        {
            AppController.Instance.FadeScreen(slide, 0, CreditsFade, 0, true);
        }
        
        // Listeners receive the fade duration so they can match the fade-out.
        AppController.Instance.GetEventManager().Publish(new OnCreditsStartFading(CreditsFade));
        yield return new WaitForSeconds(CreditsFade);

        Scene scene = AppController.Instance.GetCurrentScene();
        if (scene == Scene.Start)
        {
            creditsSlides[rollSlidePos].gameObject.transform.position = creditsInitPos;
            startMenu.OpenScreen(UIScreenType.Credits);

            foreach (var background in backgrounds)
            {
                background.SetActive(true);
            }
        }
        else if (scene == Scene.Cutscenes)
        {
            AppController.Instance.Load(Scene.Death, false);
        }
        
        // Stops the main sequence so a skip does not carry on to later slides or start EndCredits
        // again.
        StopCoroutine(creditsCoroutine);
        
        creditsSlides[rollSlidePos].gameObject.transform.position = creditsInitPos;
        creditsEnded = true;
        particles.Stop();
    }

    private IEnumerator PressKeyBlink()
    {
        bool increasing = false;
        float alphaTarget = 0;
        float duration = .5f;
        AppController.Instance.FadeScreen(pressButton, 1, duration, 0, true);
        while (!creditsStartFading)
        {
            // Alternates the alpha target between .6 and 1. A new fade is issued only when the
            // alpha exactly equals the current target.
            if(alphaTarget == pressButton.alpha)
            {
                alphaTarget = increasing ? 1 : .6f;
                AppController.Instance.FadeScreen(pressButton, alphaTarget, duration, 0, true);
                increasing = !increasing;
            }
            yield return null;
        }
        AppController.Instance.FadeScreen(pressButton, 0, CreditsFade, 0, true);
    }
}
