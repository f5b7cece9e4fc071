// Stand-in for the Unity engine API, so the game's scripts build and run without Unity.
// A particle system counts its particles: it emits by its rate while playing, Emit adds
// particles at once, and each lives its start lifetime. Nothing is drawn or moved.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4 }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // Remaining life of each particle alive, in seconds.
        private readonly List<float> lives = new List<float>();
        private System.Random random;
        private float emitDebt;
        // playOnAwake is on by default, so a new system starts playing.
        private bool playing = true;

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public AnimationCurve curve { get; set; }
            public float curveMultiplier { get; set; }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            // t is the point along the curve (0..1), lerp picks between the two constants.
            internal float Evaluate(float t, float lerp)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerp);
                    case ParticleSystemCurveMode.Curve: return curve != null ? curve.Evaluate(t) * curveMultiplier : curveMultiplier;
                    // TwoCurves mode also lands here and gives constantMax, while Unity blends
                    // between two curves in that mode.
                    default: return constantMax;
                }
            }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Gradient gradient { get; set; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        // Unity's modules are structs that view the system; here each is one object the system
        // keeps, so setting through a copy sticks the same way.
        public sealed class MainModule
        {
            /// <summary>
            /// Not read: a playing system keeps emitting without end, while in Unity a system with
            /// loop off stops emitting once its duration has passed.
            /// </summary>
            public bool loop { get; set; } = true;
            /// <summary>
            /// Not read either: every new system starts playing, while Unity leaves a system with
            /// playOnAwake off stopped until Play is called.
            /// </summary>
            public bool playOnAwake { get; set; } = true;
            public int maxParticles { get; set; } = 1000;
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startRotation { get; set; } = 0f;
            public MinMaxGradient startColor { get; set; } = Color.white;
        }

        public sealed class EmissionModule
        {
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
        }

        public sealed class ShapeModule
        {
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public Vector3 position { get; set; }
            public Vector3 scale { get; set; } = Vector3.one;
        }

        public sealed class VelocityOverLifetimeModule
        {
            public bool enabled { get; set; }
            public ParticleSystemSimulationSpace space { get; set; }
            public MinMaxCurve x { get; set; }
            public MinMaxCurve y { get; set; }
            public MinMaxCurve z { get; set; }
        }

        public sealed class NoiseModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve strength { get; set; } = 1f;
            public float frequency { get; set; } = 0.5f;
            public MinMaxCurve scrollSpeed { get; set; }
        }

        public sealed class RotationOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve z { get; set; }
        }

        public sealed class ColorOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxGradient color { get; set; } = Color.white;
        }

        public sealed class SizeOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve size { get; set; } = 1f;
        }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
        public NoiseModule noise { get; } = new NoiseModule();
        public RotationOverLifetimeModule rotationOverLifetime { get; } = new RotationOverLifetimeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();

        public int particleCount => lives.Count;

        // The game's systems have no child systems, so withChildren has nothing to reach.
        public void Play(bool withChildren = true) => playing = true;

        /// <summary>
        /// withChildren is ignored here, as in Play.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            playing = false;
            emitDebt = 0f;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) lives.Clear();
        }

        public void Emit(int count)
        {
            random ??= new System.Random(CreationIndex);
            for (int i = 0; i < count && lives.Count < main.maxParticles; i++)
                lives.Add(main.startLifetime.Evaluate((float)random.NextDouble(), (float)random.NextDouble()));
        }

        // The position only places the particles, which this stand-in does not track.
        public void Emit(EmitParams emitParams, int count) => Emit(count);

        // The engine steps every active system once a frame on scaled time, as Unity simulates them.
        internal static void StepAll(float deltaTime)
        {
            foreach (ParticleSystem ps in Engine.Find(typeof(ParticleSystem), FindObjectsInactive.Exclude).Cast<ParticleSystem>().ToList())
                ps.Step(deltaTime);
        }

        private void Step(float dt)
        {
            for (int i = lives.Count - 1; i >= 0; i--)
                if ((lives[i] -= dt) <= 0f) lives.RemoveAt(i);
            if (!playing || !emission.enabled) return;
            // The rate is sampled at curve time 0 on every step, and TwoConstants gives the
            // midpoint of its two constants. Unity evaluates rateOverTime along the system's
            // duration, so here a rate curve stays at its start value.
            emitDebt += Mathf.Max(0f, emission.rateOverTime.Evaluate(0f, 0.5f)) * dt;
            int n = Mathf.FloorToInt(emitDebt);
            emitDebt -= n;
            Emit(n);
        }
    }
}
