// Stand-in for UnityEngine.ParticleSystem, written for the .NET build: no particles are simulated; play state and
// module values are kept. Modules are views whose setters write through to the owning system, as in Unity.
namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public sealed class ParticleSystem : Component
    {
        // Module state, kept on the system so that module copies write through.
        float duration = 5f, simulationSpeed = 1f, emitterTime;
        bool loop = true, playOnAwake = true, emissionEnabled = true, shapeEnabled = true;
        int maxParticles = 1000, particles;
        MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startDelay = 0f, rateOverTime = 10f, rateOverDistance = 0f;
        ParticleSystemSimulationSpace simulationSpace;
        float shapeRadius = 1f, shapeAngle = 25f, shapeArc = 360f;
        Vector3 shapePosition, shapeRotation, shapeScale = Vector3.one;

        // Until Play or Stop is called, a system plays if playOnAwake is set, as Unity starts it when its object wakes.
        bool controlled, playing, paused;
        float playStart = float.NegativeInfinity;

        public ParticleSystem() { }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        bool Running
        {
            get
            {
                if (!controlled) return playOnAwake;
                if (!playing) return false;
                // A non-looping system ends once duration, start delay and start lifetime have
                // passed in Time.time. Each of these is read through constantMax, which the curve
                // constructors leave at 0, and simulationSpeed is not applied. Unity instead stops
                // the system when its last simulated particle dies, timed at the simulation speed.
                if (!loop && !float.IsNegativeInfinity(playStart) && Time.time - playStart > duration + startDelay.constantMax + startLifetime.constantMax)
                    playing = false;
                return playing;
            }
        }
        public bool isPlaying => Running && !paused;
        public bool isEmitting => Running && !paused && (loop || float.IsNegativeInfinity(playStart) || Time.time - playStart <= duration + startDelay.constantMax);
        public bool isPaused => paused;
        public bool isStopped => !Running && !paused;
        /// <summary>
        /// Nothing is simulated, so this changes only through Emit, Clear and a
        /// StopEmittingAndClear stop. In Unity, emission raises the count and particles leave it as
        /// their lifetimes end.
        /// </summary>
        public int particleCount => particles;
        /// <summary>
        /// This value does not advance while playing in this stub. In Unity it runs from 0 toward
        /// duration as the system plays.
        /// </summary>
        public float time { get => emitterTime; set => emitterTime = value; }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (ps.paused) { ps.paused = false; continue; }
                if (!ps.Running || !ps.controlled) { ps.playing = true; ps.playStart = Time.time; }
                ps.controlled = true;
            }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.controlled = true; ps.playing = false; ps.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.particles = 0;
            }
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var ps in Systems(withChildren)) if (ps.Running) ps.paused = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var ps in Systems(withChildren)) ps.particles = 0; }
        /// <summary>
        /// This only adds to the count, capped at maxParticles, and those particles never expire.
        /// Unity spawns real particles that die after their lifetime.
        /// </summary>
        public void Emit(int count) => particles = Mathf.Min(maxParticles, particles + Mathf.Max(0, count));

        public struct MinMaxCurve
        {
            ParticleSystemCurveMode curveMode;
            float min, max, multiplier;
            AnimationCurve minCurve, maxCurve;

            public MinMaxCurve(float constant) { curveMode = ParticleSystemCurveMode.Constant; min = 0f; max = constant; multiplier = 1f; minCurve = maxCurve = null; }
            public MinMaxCurve(float min, float max) { curveMode = ParticleSystemCurveMode.TwoConstants; this.min = min; this.max = max; multiplier = 1f; minCurve = maxCurve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { curveMode = ParticleSystemCurveMode.Curve; min = 0f; max = 0f; this.multiplier = multiplier; minCurve = null; maxCurve = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) { curveMode = ParticleSystemCurveMode.TwoCurves; this.min = 0f; this.max = 0f; this.multiplier = multiplier; minCurve = min; maxCurve = max; }

            public ParticleSystemCurveMode mode { get => curveMode; set => curveMode = value; }
            public float constant { get => max; set => max = value; }
            public float constantMax { get => max; set => max = value; }
            public float constantMin { get => min; set => min = value; }
            public float curveMultiplier { get => multiplier; set => multiplier = value; }
            public AnimationCurve curve { get => maxCurve; set => maxCurve = value; }
            public AnimationCurve curveMax { get => maxCurve; set => maxCurve = value; }
            public AnimationCurve curveMin { get => minCurve; set => minCurve = value; }

            public float Evaluate(float time) => Evaluate(time, 1f);
            public float Evaluate(float time, float lerpFactor)
            {
                switch (curveMode)
                {
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(min, max, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return maxCurve == null ? 0f : maxCurve.Evaluate(time) * multiplier;
                    case ParticleSystemCurveMode.TwoCurves:
                        return Mathf.Lerp(minCurve == null ? 0f : minCurve.Evaluate(time), maxCurve == null ? 0f : maxCurve.Evaluate(time), lerpFactor) * multiplier;
                    default: return max;
                }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
            public MinMaxCurve startDelay { get => ps.startDelay; set => ps.startDelay = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.simulationSpace; set => ps.simulationSpace = value; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => ps.rateOverDistance; set => ps.rateOverDistance = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.shapeEnabled; set => ps.shapeEnabled = value; }
            public float radius { get => ps.shapeRadius; set => ps.shapeRadius = value; }
            public float angle { get => ps.shapeAngle; set => ps.shapeAngle = value; }
            public float arc { get => ps.shapeArc; set => ps.shapeArc = value; }
            public Vector3 position { get => ps.shapePosition; set => ps.shapePosition = value; }
            public Vector3 rotation { get => ps.shapeRotation; set => ps.shapeRotation = value; }
            public Vector3 scale { get => ps.shapeScale; set => ps.shapeScale = value; }
        }
    }
}
