// Stand-in for Feel's MoreMountains.Tools: MMProgressBar keeps its progress; MMSoundManager plays clips on AudioSources recorded by ID and track, and stops, frees and fades them;
// a sound plays at its own volume times its track's and the master's.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMProgressBar : MonoBehaviour
    {
        public float BarProgress;

        // A new bar starts full.
        public void Initialization() => BarProgress = 1f;

        /// <summary>
        /// Only the normalized value is stored, and InverseLerp clamps it to 0..1, so 30 within
        /// 0..120 gives 0.25; Feel's bar also moves its foreground and delayed bar images toward
        /// that value.
        /// </summary>
        public void UpdateBar(float currentValue, float minValue, float maxValue) => BarProgress = Mathf.InverseLerp(minValue, maxValue, currentValue);
    }

    public class MMTween
    {
        public enum MMTweenCurve { LinearTween }
    }

    public class MMTweenType
    {
        public MMTweenType(MMTween.MMTweenCurve newCurve) { MMTweenCurve = newCurve; }
        public MMTween.MMTweenCurve MMTweenCurve;
        public float Evaluate(float t) => t;
    }

    public struct MMSoundManagerPlayOptions
    {
        public MMSoundManager.MMSoundManagerTracks MmSoundManagerTrack;
        public Vector3 Location;
        public bool Loop;
        public float Volume;
        public int ID;
        public bool Fade;
        public float FadeDuration;
        public bool Persistent;
        public AudioSource RecycleAudioSource;
        public float SpatialBlend;

        public static MMSoundManagerPlayOptions Default => new MMSoundManagerPlayOptions
        {
            MmSoundManagerTrack = MMSoundManager.MMSoundManagerTracks.Sfx,
            Volume = 1f,
            FadeDuration = 1f,
        };
    }

    public class MMSoundManagerSettingsSO : ScriptableObject
    {
        /// <summary>
        /// Track volumes live here only as numbers that PlaySound and Update multiply into each
        /// source's volume; Feel's settings apply track volumes through an AudioMixer.
        /// </summary>
        private readonly Dictionary<MMSoundManager.MMSoundManagerTracks, float> volumes = new Dictionary<MMSoundManager.MMSoundManagerTracks, float>();

        public float GetTrackVolume(MMSoundManager.MMSoundManagerTracks track) => volumes.TryGetValue(track, out float v) ? v : 1f;

        public void SetTrackVolume(MMSoundManager.MMSoundManagerTracks track, float volume) => volumes[track] = Mathf.Clamp01(volume);
    }

    public class MMSoundManager : MonoBehaviour
    {
        public enum MMSoundManagerTracks { Sfx, Music, UI, Master }

        public class PlayingSound
        {
            public int ID;
            public MMSoundManagerTracks Track;
            public AudioSource Source;
            public bool Persistent;
            public float Volume;
        }

        private class Fade
        {
            public PlayingSound Sound;
            public float From, To, Duration, Elapsed;
            public MMTweenType Tween;
        }

        private static MMSoundManager instance;
        private readonly List<PlayingSound> sounds = new List<PlayingSound>();
        private readonly List<AudioSource> pool = new List<AudioSource>();
        private readonly List<Fade> fades = new List<Fade>();

        public MMSoundManagerSettingsSO settingsSo;

        // A persistent singleton, made on first use when the scene has none.
        public static MMSoundManager Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<MMSoundManager>();
                if (instance == null) instance = new GameObject("MMSoundManager").AddComponent<MMSoundManager>();
                if (instance.settingsSo == null) instance.settingsSo = ScriptableObject.CreateInstance<MMSoundManagerSettingsSO>();
                return instance;
            }
        }

        public IReadOnlyList<PlayingSound> Sounds => sounds;

        private void Awake()
        {
            if (instance != null && instance != this) { Destroy(gameObject); return; }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public AudioSource PlaySound(AudioClip clip, MMSoundManagerPlayOptions options)
        {
            AudioSource source = options.RecycleAudioSource;
            if (source == null)
            {
                source = pool.FirstOrDefault(s => s != null && sounds.All(r => r.Source != s));
                if (source == null)
                {
                    var go = new GameObject("MMAudioSourcePool_" + pool.Count);
                    go.transform.SetParent(transform);
                    source = go.AddComponent<AudioSource>();
                    pool.Add(source);
                }
                source.transform.position = options.Location;
            }
            source.clip = clip;
            source.loop = options.Loop;
            source.spatialBlend = options.SpatialBlend;
            var sound = new PlayingSound { ID = options.ID, Track = options.MmSoundManagerTrack, Source = source, Persistent = options.Persistent, Volume = options.Fade ? 0f : options.Volume };
            source.Play();
            if (options.Fade) StartFade(sound, options.Volume, options.FadeDuration, new MMTweenType(MMTween.MMTweenCurve.LinearTween));
            sounds.Add(sound);
            ApplyVolume(sound);
            return source;
        }

        private IEnumerable<PlayingSound> Find(int id, AudioSource source) =>
            sounds.Where(s => source != null ? s.Source == source : s.ID == id).ToList();

        public void ControlSound(MMSoundManagerSoundControlEventTypes type, int id, AudioSource source)
        {
            foreach (var s in Find(id, source))
            {
                if (s.Source == null) continue;
                switch (type)
                {
                    case MMSoundManagerSoundControlEventTypes.Stop: s.Source.Stop(); break;
                    case MMSoundManagerSoundControlEventTypes.Free:
                        s.Source.Stop();
                        fades.RemoveAll(f => f.Sound == s);
                        sounds.Remove(s);
                        break;
                }
            }
        }

        public void FadeSound(int id, float duration, float finalVolume, MMTweenType tween)
        {
            foreach (var s in Find(id, null)) if (s.Source != null) StartFade(s, finalVolume, duration, tween);
        }

        private void StartFade(PlayingSound sound, float to, float duration, MMTweenType tween)
        {
            fades.RemoveAll(f => f.Sound == sound);
            fades.Add(new Fade { Sound = sound, From = sound.Volume, To = to, Duration = duration, Tween = tween });
        }

        private void ApplyVolume(PlayingSound s)
        {
            float track = settingsSo.GetTrackVolume(s.Track);
            s.Source.volume = s.Volume * (s.Track == MMSoundManagerTracks.Master ? track : track * settingsSo.GetTrackVolume(MMSoundManagerTracks.Master));
        }

        // Sounds that have ended are freed; fades run on unscaled time, so they go on while the game is paused.
        private void Update()
        {
            sounds.RemoveAll(s => s.Source == null || !s.Source.isPlaying);
            foreach (var f in fades.ToList())
            {
                f.Elapsed += Time.unscaledDeltaTime;
                float t = f.Duration > 0f ? Mathf.Clamp01(f.Elapsed / f.Duration) : 1f;
                f.Sound.Volume = Mathf.Lerp(f.From, f.To, f.Tween.Evaluate(t));
                if (t >= 1f || f.Sound.Source == null) fades.Remove(f);
            }
            foreach (var s in sounds) ApplyVolume(s);
        }
    }

    /// <summary>
    /// Only Stop and Free exist here; Feel's control event types also include Pause and Resume.
    /// </summary>
    public enum MMSoundManagerSoundControlEventTypes { Stop, Free }

    public static class MMSoundManagerSoundPlayEvent
    {
        public static AudioSource Trigger(AudioClip audioClip, MMSoundManagerPlayOptions options) => MMSoundManager.Instance.PlaySound(audioClip, options);
    }

    public static class MMSoundManagerSoundControlEvent
    {
        public static void Trigger(MMSoundManagerSoundControlEventTypes eventType, int soundID, AudioSource source = null) =>
            MMSoundManager.Instance.ControlSound(eventType, soundID, source);
    }

    public static class MMSoundManagerSoundFadeEvent
    {
        public static void Trigger(int soundID, float fadeDuration, float finalVolume, MMTweenType fadeTween) =>
            MMSoundManager.Instance.FadeSound(soundID, fadeDuration, finalVolume, fadeTween);
    }
}
