// Stand-in for Unity's AudioSource and AudioClip (no audio engine): they keep their settings and playing state.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// The channels and stream arguments are ignored here, while Unity's clip keeps its channel
        /// count.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        float vol = 1f, startTime;
        bool playing;

        public AudioClip clip { get; set; }
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public float spatialBlend { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => playing && (loop || clip == null || clip.length <= 0f || Time.unscaledTime - startTime < clip.length);

        public void Play() { playing = true; startTime = Time.unscaledTime; }
        public void Stop() => playing = false;
    }
}
