using System;
using GiftForPlayerOne;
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
            return UnityEngine.Object.FindAnyObjectByType<PlayerMotor2D>();
        }

        /// <summary>The example's whole scene: the core one with OneShotDirector.</summary>
        protected static OneShot.OneShotDirector OneShotScene()
        {
            Program.BuildScene();
            return OneShot.OneShotDirector.Instance;
        }

        /// <summary>Any key ends the opening; runs until the overlay says it is done. The opening
        /// looks for the key only on the frames it resumes, so the key is tapped until it is done.</summary>
        protected void SkipOpening(OneShot.OneShotDirector director)
        {
            Engine.Frame();
            for (int i = 0; i < 600 && !director.Story.OpeningDone; i++)
            {
                Press(Key.Enter);
                Release(Key.Enter);
            }
        }

        protected static void Seconds(float s) => Engine.Run(s);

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
    }
}
