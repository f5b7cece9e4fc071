using System;
using System.Collections.Generic;
using System.Linq;
using GiftForPlayerOne;
using GiftForPlayerOne.OneShot;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The stand-in's scene is global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GiftForPlayerOne.Tests
{
    /// <summary>Each test starts from an empty scene with a keyboard; Player() builds the
    /// example's core scene.</summary>
    public abstract class SceneTest
    {
        protected readonly Keyboard keyboard;

        protected SceneTest()
        {
            Engine.NewScene();
            keyboard = InputSystem.AddDevice<Keyboard>();
        }

        protected static PlayerMotor2D Player()
        {
            Program.BuildCoreScene();
            return Her();
        }

        /// <summary>The example's whole scene: the core one with OneShotDirector.</summary>
        protected static OneShotDirector OneShotScene()
        {
            Program.BuildScene();
            return OneShotDirector.Instance;
        }

        /// <summary>Any key ends the opening; runs until the overlay says it is done. The opening
        /// looks for the key only on the frames it resumes, so the key is tapped until it is done.</summary>
        protected void SkipOpening(OneShotDirector director)
        {
            Engine.Frame();
            for (int i = 0; i < 600 && !director.Story.OpeningDone; i++)
            {
                Press(Key.Enter);
                Release(Key.Enter);
            }
        }

        protected static PlayerMotor2D Her() => UnityEngine.Object.FindAnyObjectByType<PlayerMotor2D>();

        /// <summary>Sets her down at a point, still, and runs one frame.</summary>
        protected static void Put(float x, float y = 0.8f)
        {
            Rigidbody2D body = Her().Body;
            body.position = new Vector2(x, y);
            body.linearVelocity = Vector2.zero;
            Engine.Frame();
        }

        protected static void Seconds(float s) => Engine.Run(s);

        /// <summary>Runs frames until done, failing past the limit instead of hanging.</summary>
        protected static void Until(Func<bool> done, float seconds = 30f)
        {
            for (int i = 0; i < seconds * 60f && !done(); i++) Engine.Frame();
            Assert.True(done(), "timed out");
        }

        protected void Press(Key key) { keyboard.SetKey(key, true); Engine.Frame(); }
        protected void Release(Key key) { keyboard.SetKey(key, false); Engine.Frame(); }

        protected static GameObject Box(string name, Vector2 at, Vector2 size, bool trigger = false)
        {
            var go = new GameObject(name);
            go.transform.position = at;
            var box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = trigger;
            return go;
        }

        /// <summary>An empty named object at a point: an anchor or a story cue the scene reads.</summary>
        protected static Transform Anchor(string name, float x, float y = 0f)
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(x, y, 0f);
            return go.transform;
        }

        /// <summary>The clips her audio sources have played as one-shots, in order.</summary>
        protected static List<string> Sounds() =>
            Her().GetComponents<AudioSource>().SelectMany(s => s.OneShots).Select(o => o.clip.name).ToList();

        protected static int Played(string clip) => Sounds().Count(name => name == clip);

        protected static int Particles(ParticleRig rig, string kind) =>
            rig.transform.Find("Weather " + kind).GetComponent<ParticleSystem>().particleCount;
    }
}
