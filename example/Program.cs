// The start: does the engine's part of a Unity player. It builds the scene that the game's
// classes need, adds a keyboard, plays the key events read from standard input
// ("<seconds> <Key> down|up", one per line) and runs 60 frames per second of game time,
// printing one status line each second.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using GiftForPlayerOne;
using GiftForPlayerOne.OneShot;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Program
{
    private const string SceneName = "FlowSpine_OneShot";

    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10f;
        var events = new List<(float at, Key key, bool down)>();
        if (Console.IsInputRedirected)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3) continue;
                events.Add((float.Parse(parts[0], CultureInfo.InvariantCulture), Enum.Parse<Key>(parts[1], true), parts[2] == "down"));
            }
        }
        events = events.OrderBy(e => e.at).ToList();

        SceneManager.Register(SceneName, BuildScene);
        SceneManager.Start(SceneName);
        Keyboard keyboard = InputSystem.AddDevice<Keyboard>();

        int frames = Mathf.RoundToInt(seconds * 60f), next = 0;
        for (int frame = 1; frame <= frames; frame++)
        {
            // Events due by this frame's time go down before it runs.
            float now = frame / 60f;
            while (next < events.Count && events[next].at <= now + 1e-4f)
            {
                keyboard.SetKey(events[next].key, events[next].down);
                next++;
            }
            Engine.Frame();
            if (frame % 60 == 0) Console.WriteLine(Status());
        }
    }

    /// <summary>The whole scene: the core one, with OneShotDirector beside the player.</summary>
    public static void BuildScene()
    {
        BuildCoreScene();
        new GameObject("OneShot").AddComponent<OneShotDirector>();
    }

    /// <summary>The core scene: camera rig, a long ground, the player, the stage director.</summary>
    public static void BuildCoreScene()
    {
        var ground = new GameObject("Ground");
        ground.transform.position = new Vector3(1000f, -0.5f, 0f);
        ground.AddComponent<BoxCollider2D>().size = new Vector2(2100f, 1f);
        ground.AddComponent<GroundSurface2D>();

        var player = new GameObject("Player");
        player.tag = "Player";
        player.transform.position = new Vector3(0f, 0.8f, 0f);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.6f);
        player.AddComponent<SpeedMomentumController>();
        player.AddComponent<PlayerKnockdownController>();
        player.AddComponent<PlayerInputRouter>();
        PlayerMotor2D motor = player.AddComponent<PlayerMotor2D>();

        var stage = new GameObject("Stage");
        stage.AddComponent<StageDirector>();
        stage.AddComponent<StageRuntimeController>();

        var view = new GameObject("Main Camera");
        view.tag = "MainCamera";
        view.AddComponent<Camera>();
        view.AddComponent<PerspectiveCameraRig2D>().SetTarget(player.transform, motor);
    }

    private static string Status()
    {
        PlayerMotor2D motor = Object.FindAnyObjectByType<PlayerMotor2D>();
        StageRuntimeController stage = Object.FindAnyObjectByType<StageRuntimeController>();
        SpeedMomentumController momentum = motor != null ? motor.GetComponent<SpeedMomentumController>() : null;
        Vector3 p = motor != null ? motor.transform.position : Vector3.zero;
        return string.Format(CultureInfo.InvariantCulture, "t={0:0.0} x={1:0.00} y={2:0.00} speed={3:0.00} grounded={4} stage={5}{6}",
            Time.time, p.x, p.y, momentum != null ? momentum.CurrentSpeed : 0f, motor != null && motor.IsGrounded, stage != null ? stage.CurrentStage.ToString() : "-", StoryTexts());
    }

    // The texts the story overlay shows now: non-empty labels whose groups are not faded out.
    private static string StoryTexts()
    {
        StoryUI story = OneShotDirector.Instance != null ? OneShotDirector.Instance.Story : null;
        if (story == null) return "";
        var shown = story.GetComponentsInChildren<UnityEngine.UI.Text>()
            .Where(t => t.enabled && !string.IsNullOrWhiteSpace(t.text) && Visible(t.transform))
            .Select(t => Regex.Replace(t.text, "<[^>]*>", "").Replace("\n", " / ").Trim());
        return string.Concat(shown.Select(s => " | " + s));
    }

    private static bool Visible(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0.01f) return false;
        }
        return true;
    }
}
