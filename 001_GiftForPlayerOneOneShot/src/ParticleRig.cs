/*
 * Builds nine looping world-space particle systems under one parent in Awake. Each is registered
 * under a string key with a base emission rate, and all start out emitting nothing. SetWeights
 * later scales each rate by the matching Mood field. LateUpdate keeps the parent under the camera,
 * so the spawn boxes follow the view while emitted particles stay where they were born. Burst
 * emits extra particles of a named kind at a chosen point, apart from the running rate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// The weather rig: ambient particle systems (motes, leaves, paper, rain, petals,
    /// stars, fireflies, sparks, confetti), each with an emission weight set from a mood,
    /// plus one-shot bursts. Particles are emitted in world space from a camera-following
    /// parent.
    public sealed class ParticleRig : MonoBehaviour
    {
        /// <summary>
        /// Set and Burst quietly ignore keys not found here.
        /// </summary>
        private readonly Dictionary<string, Kind> kinds = new Dictionary<string, Kind>();
        private Camera view;

        /// <summary>
        /// baseRate is the particles-per-second rate at weight 1.
        /// </summary>
        private sealed class Kind { public ParticleSystem system; public float baseRate; }

        private void Awake()
        {
            // key, texture, rate per second at weight 1, size, life, speed, direction,
            // shaping: turbulence, spin, stretch?, fade-in/out, far-depth scaling
            Make("motes", "mote", 22f, new Color(1f, 0.96f, 0.82f, 0.55f), 0.12f, 0.28f, 7f, 11f, new Vector3(0.15f, 0.12f, 0f), 0.25f, 0f, false, true);
            Make("leaves", "leaf", 9f, new Color(0.62f, 0.72f, 0.42f, 1f), 0.22f, 0.32f, 6f, 9f, new Vector3(2.2f, -0.5f, 0f), 1.2f, 220f);
            Make("paper", "paper", 10f, new Color(1f, 1f, 1f, 1f), 0.4f, 0.75f, 7f, 10f, new Vector3(1.4f, -1.1f, 0f), 1.2f, 160f);
            // Rain is the only stretched kind. At weight 1 it keeps about 325 particles alive
            // (260/s × ~1.25 s), nearing the 1500 cap around weight 4.6.
            Make("rain", "rain", 260f, new Color(0.82f, 0.88f, 0.95f, 0.65f), 0.06f, 0.08f, 1.1f, 1.4f, new Vector3(-2.5f, -22f, 0f), 0.5f, 0f, true);
            Make("petals", "petal", 26f, new Color(1f, 0.78f, 0.86f, 1f), 0.14f, 0.24f, 7f, 10f, new Vector3(1.3f, -0.9f, 0f), 0.9f, 260f);
            // Stars have no velocity or turbulence, so they only fade and swell in place in the
            // far box.
            Make("stars", "star", 9f, Color.white, 0.1f, 0.22f, 5f, 8f, Vector3.zero, 0f, 0f, false, true, true);
            Make("fireflies", "mote", 10f, new Color(1f, 0.9f, 0.45f, 0.9f), 0.14f, 0.24f, 4f, 7f, new Vector3(0f, 0.25f, 0f), 0.6f, 0f, false, true);
            Make("sparks", "star", 28f, new Color(1f, 0.93f, 0.72f, 1f), 0.12f, 0.3f, 3f, 6f, new Vector3(0f, 3.5f, 0f), 0.8f, 0f, false, true);
            Make("confetti", "confetti", 30f, Color.white, 0.1f, 0.16f, 4f, 6f, new Vector3(0.3f, -2.2f, 0f), 1.4f, 540f, false, false, false, true);
        }

        private void Make(string key, string texture, float rate, Color color, float sizeMin, float sizeMax,
                          float lifeMin, float lifeMax, Vector3 velocity, float turbulence, float spin = 0f,
                          bool stretch = false, bool fadeInOut = false, bool far = false, bool rainbow = false)
        {
            GameObject go = new GameObject("Weather " + key);
            go.transform.SetParent(transform, false);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = ps.main;
            main.loop = true;
            main.playOnAwake = false;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(lifeMin, lifeMax);
            main.startSize = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
            // With zero start speed, all drift comes from velocity over lifetime and noise.
            main.startSpeed = 0f;
            main.maxParticles = 1500;
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            if (rainbow)
            {
                Gradient rainbowGrad = new Gradient();
                rainbowGrad.SetKeys(
                    new[] { new GradientColorKey(Mood.Hex("#E4572E"), 0f), new GradientColorKey(Mood.Hex("#F2B134"), 0.25f),
                            new GradientColorKey(Mood.Hex("#3F8FD2"), 0.5f), new GradientColorKey(Mood.Hex("#6FBF73"), 0.75f), new GradientColorKey(Mood.Hex("#F28DA2"), 1f) },
                    new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
                // RandomColor gives each particle a start colour from a random point on the
                // five-colour gradient, so the color argument goes unused.
                main.startColor = new ParticleSystem.MinMaxGradient(rainbowGrad) { mode = ParticleSystemGradientMode.RandomColor };
            }
            else
            {
                main.startColor = color;
            }

            ParticleSystem.EmissionModule emission = ps.emission;
            // Nothing is emitted until SetWeights sets a rate.
            emission.rateOverTime = 0f;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            // The far box is wider and sits 6 up and 14 deep, drawn beneath everything at
            // sortingOrder -10. The near box sits at depth 2.
            shape.scale = far ? new Vector3(70f, 26f, 6f) : new Vector3(56f, 24f, 9f);
            shape.position = far ? new Vector3(0f, 6f, 14f) : new Vector3(0f, 0f, 2f);

            ParticleSystem.VelocityOverLifetimeModule vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            // Each axis draws a constant between 0.7 and 1.3 times the given value; for example,
            // rain falls at 15.4–28.6 units/s. z is held at 0, so particles keep the depth they
            // spawned at.
            vel.x = new ParticleSystem.MinMaxCurve(velocity.x * 0.7f, velocity.x * 1.3f);
            vel.y = new ParticleSystem.MinMaxCurve(velocity.y * 0.7f, velocity.y * 1.3f);
            vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);

            if (turbulence > 0f)
            {
                ParticleSystem.NoiseModule noise = ps.noise;
                noise.enabled = true;
                noise.strength = turbulence;
                noise.frequency = 0.35f;
                noise.scrollSpeed = 0.3f;
            }

            if (spin > 0f)
            {
                ParticleSystem.RotationOverLifetimeModule rot = ps.rotationOverLifetime;
                rot.enabled = true;
                // spin is in degrees per second, so confetti's 540 becomes a random rate within
                // ±9.42 rad/s.
                rot.z = new ParticleSystem.MinMaxCurve(-spin * Mathf.Deg2Rad, spin * Mathf.Deg2Rad);
            }

            ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient grad = new Gradient();
            // Alpha multiplies the start colour. fadeInOut kinds ramp in over 30% of life, hold to
            // 60% and then fade out; the others ramp in over 8% and hold to 85%.
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                fadeInOut
                    ? new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.3f), new GradientAlphaKey(1f, 0.6f), new GradientAlphaKey(0f, 1f) }
                    : new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.08f), new GradientAlphaKey(1f, 0.85f), new GradientAlphaKey(0f, 1f) });
            col.color = grad;

            if (far)
            {
                // Far particles swell and shrink again over their lifetime.
                ParticleSystem.SizeOverLifetimeModule size = ps.sizeOverLifetime;
                size.enabled = true;
                size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                    new Keyframe(0f, 0.4f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0.4f)));
            }

            ParticleSystemRenderer renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = OneShotAssets.ParticleMaterial(texture);
            // Stretch draws each particle along its velocity, lengthened by velocityScale and
            // lengthScale.
            renderer.renderMode = stretch ? ParticleSystemRenderMode.Stretch : ParticleSystemRenderMode.Billboard;
            if (stretch) { renderer.velocityScale = 0.05f; renderer.lengthScale = 1.5f; }
            renderer.sortingOrder = far ? -10 : 10;

            ps.Play();
            kinds[key] = new Kind { system = ps, baseRate = rate };
        }

        /// Reads the current mood's emission weights into the running systems.
        public void SetWeights(Mood m)
        {
            Set("motes", m.motes);
            Set("leaves", m.leaves);
            Set("paper", m.paper);
            Set("rain", m.rain);
            Set("petals", m.petals);
            Set("stars", m.stars);
            Set("fireflies", m.fireflies);
            Set("sparks", m.sparks);
            Set("confetti", m.confetti);
        }

        private void Set(string key, float weight)
        {
            if (!kinds.TryGetValue(key, out Kind kind)) return;
            ParticleSystem.EmissionModule emission = kind.system.emission;
            // Negative weights clamp to zero; a rain weight of 0.5 gives 130 particles per second.
            emission.rateOverTime = Mathf.Max(0f, weight) * kind.baseRate;
        }

        private void LateUpdate()
        {
            // The camera is looked up again when none is held or it was disabled, preferring
            // Camera.main and then any camera.
            if (view == null || !view.isActiveAndEnabled)
                view = Camera.main != null ? Camera.main : FindAnyObjectByType<Camera>();
            if (view == null) return;
            Vector3 p = view.transform.position;
            // The parent sits 1 unit below the camera at depth 0, so box depths stay fixed in
            // world z whatever the camera's z.
            transform.position = new Vector3(p.x, p.y - 1f, 0f);
        }

        /// One-shot burst of the given kind at a world position.
        public void Burst(string key, Vector3 position, int count)
        {
            if (!kinds.TryGetValue(key, out Kind kind)) return;
            // Every particle appears exactly at position rather than spread through the box. Other
            // start values come from the main module, and the burst fires even at weight zero.
            ParticleSystem.EmitParams ep = new ParticleSystem.EmitParams { position = position, applyShapeToPosition = false };
            kind.system.Emit(ep, count);
        }
    }
}
