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
