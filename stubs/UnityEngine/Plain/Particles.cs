// Stand-in for the engine's particle system: keeps its module settings and play state; no particle is simulated
// or drawn. A system counts as alive while it plays, until its duration and lifetime are over unless it loops.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        internal MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, rateOverTime = 10f, startDelay = 0f;
        internal MinMaxCurve sizeCurve = 1f, velocityX, velocityY, velocityZ;
        internal MinMaxGradient startColor = new MinMaxGradient(Color.white);
        internal int maxParticles = 1000;
        internal float duration = 5f;
        internal bool loop = true, emissionEnabled = true, sizeEnabled, velocityEnabled, shapeEnabled = true;
        internal Mesh shapeMesh;
        internal float shapeRadius = 1f;
        // Plays from the start, as a system set to play on awake does.
        bool playing = true;
        float startedAt = Time.time;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public bool isPlaying => playing;

        ParticleSystem[] Targets(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var p in Targets(withChildren)) { p.playing = true; p.startedAt = Time.time; }
        }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            // The stop behaviour is ignored, so both modes stop the system at once and IsAlive
            // turns false immediately. In Unity, StopEmitting lets the existing particles live out
            // their lifetime and keeps IsAlive true until they die, and only StopEmittingAndClear
            // removes them.
            foreach (var p in Targets(withChildren)) p.playing = false;
        }
        public void Clear(bool withChildren = true) { }
        public void Emit(int count) { }
        public bool IsAlive(bool withChildren = true)
        {
            foreach (var p in Targets(withChildren))
                if (p.playing && (p.loop || Time.time - p.startedAt < p.duration + p.startLifetime.constantMax)) return true;
            return false;
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public float constant { get => constantMax; set { constantMin = constantMax = value; } }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }

            /// <summary>
            /// TwoCurves is evaluated here with the single curve times the multiplier, and lerp is
            /// ignored. Unity blends its separate minimum and maximum curves by lerp.
            /// </summary>
            public float Evaluate(float t, float lerp = 1f) => mode switch
            {
                ParticleSystemCurveMode.Constant => constantMax,
                ParticleSystemCurveMode.TwoConstants => Mathf.Lerp(constantMin, constantMax, lerp),
                _ => (curve != null ? curve.Evaluate(t) : 0f) * curveMultiplier,
            };

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem p;
            internal MainModule(ParticleSystem p) { this.p = p; }
            public MinMaxCurve startLifetime { get => p.startLifetime; set => p.startLifetime = value; }
            /// <summary>
            /// In this stub a multiplier only changes curveMultiplier, which Evaluate uses only in
            /// the curve modes, so setting it on a Constant curve changes nothing. In Unity the
            /// multiplier of a Constant curve is the constant itself. The same holds for the
            /// startSpeed and rateOverTime multipliers.
            /// </summary>
            public float startLifetimeMultiplier { get => p.startLifetime.curveMultiplier; set { var c = p.startLifetime; c.curveMultiplier = value; p.startLifetime = c; } }
            public MinMaxCurve startSpeed { get => p.startSpeed; set => p.startSpeed = value; }
            public float startSpeedMultiplier { get => p.startSpeed.curveMultiplier; set { var c = p.startSpeed; c.curveMultiplier = value; p.startSpeed = c; } }
            public MinMaxCurve startSize { get => p.startSize; set => p.startSize = value; }
            public MinMaxCurve startDelay { get => p.startDelay; set => p.startDelay = value; }
            public MinMaxGradient startColor { get => p.startColor; set => p.startColor = value; }
            public int maxParticles { get => p.maxParticles; set => p.maxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem p;
            internal EmissionModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.emissionEnabled; set => p.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => p.rateOverTime; set => p.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => p.rateOverTime.curveMultiplier; set { var c = p.rateOverTime; c.curveMultiplier = value; p.rateOverTime = c; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem p;
            internal ShapeModule(ParticleSystem p) { this.p = p; }
            public Mesh mesh { get => p.shapeMesh; set => p.shapeMesh = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal SizeOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.sizeEnabled; set => p.sizeEnabled = value; }
            public MinMaxCurve size { get => p.sizeCurve; set => p.sizeCurve = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal VelocityOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.velocityEnabled; set => p.velocityEnabled = value; }
            public MinMaxCurve x { get => p.velocityX; set => p.velocityX = value; }
            public MinMaxCurve y { get => p.velocityY; set => p.velocityY = value; }
            public MinMaxCurve z { get => p.velocityZ; set => p.velocityZ = value; }
        }
    }
}
