// Stand-in for UnityEngine's ParticleSystem: records Play/Stop/Emit/Clear; modules are value holders; playing time runs on Time.time.
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12 }

    public struct MinMaxCurve
    {
        public ParticleSystemCurveMode mode;
        public float constantMin, constantMax, curveMultiplier;
        public AnimationCurve curve;

        public MinMaxCurve(float constant) : this() { constantMax = constant; curveMultiplier = 1f; }
        public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
        public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
        public float constant { get => constantMax; set => constantMax = value; }
        public float Evaluate(float time, float lerp = 1f)
        {
            switch (mode)
            {
                case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerp);
                case ParticleSystemCurveMode.Curve: return curve != null ? curve.Evaluate(time) * curveMultiplier : 0f;
                // TwoCurves falls here and gives constantMax, while Unity blends between the two
                // curves.
                default: return constantMax;
            }
        }
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    public struct MinMaxGradient
    {
        public ParticleSystemGradientMode mode;
        public Color colorMin, colorMax;
        public Gradient gradient;

        public MinMaxGradient(Color color) : this() { colorMax = color; }
        public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
        public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
        public Color color { get => colorMax; set => colorMax = value; }
        public Color Evaluate(float time, float lerp = 1f)
        {
            switch (mode)
            {
                case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, lerp);
                case ParticleSystemGradientMode.Gradient: return gradient != null ? gradient.Evaluate(time) : Color.white;
                // TwoGradients and RandomColor fall here and give colorMax, unlike Unity, which
                // samples the gradients.
                default: return colorMax;
            }
        }
        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
    }

    // A Behaviour here (a Component in Unity) so that activation restarts it when playOnAwake is set.
    public class ParticleSystem : Behaviour
    {
        // Module state, kept on the system so that module copies (structs) write through, as in Unity.
        internal float duration = 5f, startDelay, simulationSpeed = 1f, rate = 10f, rateDistance, radius = 1f, angle = 25f;
        internal bool loop = true, playOnAwake = true, emissionEnabled = true, shapeEnabled = true;
        internal MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f;
        internal MinMaxGradient startColor = Color.white;
        internal int maxParticles = 1000;
        internal ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        internal Vector3 shapeScale = Vector3.one;

        bool playing, paused, emittingStopped;
        float playStart, stopTime;
        int emitted;

        /// <summary>Counts of calls, for tests and the host.</summary>
        public int PlayCount { get; private set; }
        public int EmitCount { get; private set; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        internal override void CallEnable() { base.CallEnable(); if (playOnAwake) { playing = false; Play(false); } }
        internal override void CallDisable() { base.CallDisable(); playing = paused = false; emitted = 0; }

        float Now => Time.time;
        /// <summary>
        /// A lifetime given as a curve counts only through its constants (zero unless they were
        /// set), where Unity evaluates the curve.
        /// </summary>
        float MaxLifetime => Mathf.Max(startLifetime.constantMax, startLifetime.constantMin);

        public bool isPlaying
        {
            get
            {
                if (!playing || paused || !gameObject.activeInHierarchy) return false;
                float t = (Now - playStart) * simulationSpeed;
                if (emittingStopped) return (Now - stopTime) * simulationSpeed < MaxLifetime;
                return loop || t < startDelay + duration + MaxLifetime;
            }
        }
        public bool isEmitting
        {
            get
            {
                if (!isPlaying || emittingStopped) return false;
                return loop || (Now - playStart) * simulationSpeed < startDelay + duration;
            }
        }
        public bool isStopped => !isPlaying && !paused;
        public bool isPaused => paused;
        public float time => playing ? (Now - playStart) * simulationSpeed : 0f;
        /// <summary>
        /// Nothing is simulated: the count is the Emit total plus rate times elapsed time (up to
        /// the max lifetime), capped at maxParticles; for example, rate 10 after 0.5 s gives 5
        /// particles.
        /// </summary>
        public int particleCount => isPlaying || paused ? emitted + (isEmitting && emissionEnabled ? Mathf.Min(maxParticles, (int)(rate * Mathf.Min(time, MaxLifetime))) : 0) : 0;

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (ps.paused) { ps.paused = false; continue; }
                if (ps.isEmitting) continue;
                ps.playing = true; ps.emittingStopped = false; ps.playStart = ps.Now; ps.PlayCount++;
            }
        }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { ps.playing = false; ps.emitted = 0; }
                else if (ps.playing && !ps.emittingStopped) { ps.emittingStopped = true; ps.stopTime = ps.Now; }
                ps.paused = false;
            }
        }
        public void Pause(bool withChildren = true) { foreach (var ps in Systems(withChildren)) if (ps.isPlaying) ps.paused = true; }
        public void Clear(bool withChildren = true) { foreach (var ps in Systems(withChildren)) ps.emitted = 0; }
        public bool IsAlive(bool withChildren = true) => Systems(withChildren).Any(ps => ps.isPlaying);

        /// <summary>Emits count particles now; they live for the start lifetime.</summary>
        public void Emit(int count)
        {
            EmitCount += count;
            emitted = Mathf.Min(maxParticles, emitted + count);
            if (!playing || !isPlaying) { playing = true; emittingStopped = true; stopTime = Now; playStart = Now; }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
            /// <summary>
            /// Only the constant part of the delay is stored; a two-constant or curve delay loses
            /// its range here.
            /// </summary>
            public MinMaxCurve startDelay { get => ps.startDelay; set => ps.startDelay = value.constant; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public MinMaxCurve gravityModifier { get => ps.gravityModifier; set => ps.gravityModifier = value; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            /// <summary>
            /// Only the constant is kept, so a curve or two-constant rate set here reads back as a
            /// plain constant, unlike Unity, which keeps the whole curve.
            /// </summary>
            public MinMaxCurve rateOverTime { get => ps.rate; set => ps.rate = value.constant; }
            public float rateOverTimeMultiplier { get => ps.rate; set => ps.rate = value; }
            public MinMaxCurve rateOverDistance { get => ps.rateDistance; set => ps.rateDistance = value.constant; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.shapeEnabled; set => ps.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => ps.shapeType; set => ps.shapeType = value; }
            public float radius { get => ps.radius; set => ps.radius = value; }
            public float angle { get => ps.angle; set => ps.angle = value; }
            public Vector3 scale { get => ps.shapeScale; set => ps.shapeScale = value; }
        }
    }
}
