// Stand-in for Feel's MoreMountains.Feedbacks: MMFeedbacks plays the MMFeedback components on its object and keeps whether it is playing; the text reveal shows its text over frames.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMFeedbacks : MonoBehaviour
    {
        public List<MMFeedback> Feedbacks = new List<MMFeedback>();
        private bool initialized;
        private float elapsed;

        public bool IsPlaying { get; private set; }

        // Feedbacks play together, so the whole lasts as long as the longest.
        public float TotalDuration => Feedbacks.Where(f => f != null && f.Active).Select(f => f.FeedbackDuration).DefaultIfEmpty(0f).Max();

        public void Initialization()
        {
            if (Feedbacks.Count == 0) Feedbacks.AddRange(GetComponents<MMFeedback>());
            initialized = true;
        }

        public void PlayFeedbacks()
        {
            if (!initialized) Initialization();
            elapsed = 0f;
            IsPlaying = true;
            foreach (var f in Feedbacks) if (f != null && f.Active) f.Play();
        }

        public void StopFeedbacks()
        {
            foreach (var f in Feedbacks) if (f != null) f.Stop();
            IsPlaying = false;
        }

        public void ResetFeedbacks()
        {
            foreach (var f in Feedbacks) if (f != null) f.ResetFeedback();
            IsPlaying = false;
        }

        private void Update()
        {
            if (!IsPlaying) return;
            elapsed += Time.deltaTime;
            if (elapsed >= TotalDuration) IsPlaying = false;
        }
    }

    public class MMFeedback : MonoBehaviour
    {
        public bool Active = true;
        public virtual float FeedbackDuration => 0f;
        public virtual void Play() { }
        public virtual void Stop() { }
        public virtual void ResetFeedback() { }
    }

    public class MMCameraShakeProperties
    {
        public float Duration = 0.2f;
        public float Amplitude = 2f;
        public float Frequency = 40f;
    }

    // No camera shaker listens here; the shake keeps its properties and lasts its duration.
    public class MMFeedbackCameraShake : MMFeedback
    {
        public MMCameraShakeProperties CameraShakeProperties = new MMCameraShakeProperties();
        public override float FeedbackDuration => CameraShakeProperties.Duration;
    }

    public class MMFeedbackTMPTextReveal : MMFeedback
    {
        public TMP_Text TargetTMPText;
        public string NewText;
        public float IntervalBetweenReveals = 0.01f;
        private bool revealing;
        private float timer;

        // Characters TMP shows: tags take no place, <br> is one line break.
        private static int VisibleLength(string text) => text == null ? 0 : Regex.Replace(text.Replace("<br>", "\n"), "<[^>]*>", "").Length;

        public override float FeedbackDuration => VisibleLength(NewText ?? TargetTMPText?.text) * IntervalBetweenReveals;

        public override void Play()
        {
            if (TargetTMPText == null) return;
            if (NewText != null) TargetTMPText.text = NewText;
            TargetTMPText.maxVisibleCharacters = 0;
            timer = 0f;
            revealing = true;
        }

        public override void Stop() => revealing = false;

        public bool IsFinished() => TargetTMPText.maxVisibleCharacters >= VisibleLength(TargetTMPText.text);

        public void RevealAllText()
        {
            revealing = false;
            TargetTMPText.maxVisibleCharacters = VisibleLength(TargetTMPText.text);
        }

        // The next text to reveal, shown hidden until the feedback plays.
        public void AddNewText(string text)
        {
            NewText = text;
            TargetTMPText.text = text;
            TargetTMPText.maxVisibleCharacters = 0;
        }

        private void Update()
        {
            if (!revealing) return;
            timer += Time.deltaTime;
            int total = VisibleLength(TargetTMPText.text);
            TargetTMPText.maxVisibleCharacters = Mathf.Min(total, (int)(timer / IntervalBetweenReveals));
            if (TargetTMPText.maxVisibleCharacters >= total) revealing = false;
        }
    }

    public enum MMTimeScaleMethods { For }

    // Sets the time scale; the game only asks for changes that hold until the next one (infinite).
    public static class MMTimeScaleEvent
    {
        public static void Trigger(MMTimeScaleMethods timeScaleMethod, float timeScale, float duration, bool lerp, float lerpSpeed, bool infinite)
        {
            // Sets Time.timeScale directly and ignores lerp; in Feel the change needs an
            // MMTimeScaleManager listening.
            Time.timeScale = timeScale;
        }
    }
}
