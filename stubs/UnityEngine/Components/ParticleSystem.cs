// Stand-in for Unity's ParticleSystem (no particle simulation): keeps its main settings and its playing state.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
        }

        float duration = 5f, playStart;
        bool loop = true, playing;
        int maxParticles = 1000;
        MinMaxCurve startLifetime = 5f;

        public MainModule main => new MainModule(this);
        public bool isPlaying => playing && (loop || Time.time - playStart < duration + startLifetime.constant);

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren)) { ps.playing = true; ps.playStart = Time.time; }
        }

        public void Stop() => Stop(true);
        /// <summary>
        /// stopBehavior is ignored here, so StopEmittingAndClear clears nothing, unlike Unity.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Systems(withChildren)) ps.playing = false;
        }

        /// <summary>
        /// Empty here; Unity's Clear removes every live particle.
        /// </summary>
        public void Clear() { }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
