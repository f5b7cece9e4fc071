/*
 * Scene tests for the cameras, the narrative sequence runner with its dialogue and choice panel,
 * the graduation ending, memory fragments, pace companions, ambient movers and the jump arc check.
 * The private helpers build UI as GameObjects with RectTransforms and wire components by field
 * name through Add and Set, which take name and value pairs, so the object names given here are
 * also the names that tests later look up with GameObject.Find. Each test moves time on with
 * Seconds, Until or Engine.Frame and presses keys, then asserts on transforms, UI text, alphas and
 * component state. Two tests set Time.timeScale to zero to show that waits and fades run on
 * unscaled time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Step = GiftForPlayerOne.NarrativeStep;
using Kind = GiftForPlayerOne.NarrativeStepType;

namespace GiftForPlayerOne.Tests
{
    public sealed class CoreStoryTests : SceneTest
    {
        // ---- scene pieces ----

        private static GameObject Ui(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// GameObject.Find returns only active objects, so this throws a NullReferenceException for
        /// a hidden or missing name; tests that expect a hidden panel call GameObject.Find directly
        /// and assert null.
        /// </summary>
        private static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

        // A canvas with the dialogue panel and its choice panel, wired as the prefab is.
        private static DialogueUIController DialoguePanel()
        {
            Transform canvas = Ui("Canvas").transform;
            Transform say = Ui("Dialogue", canvas).transform, ask = Ui("Choice", canvas).transform;
            return Ui("DialogueUI", canvas).Add<DialogueUIController>(
                "dialogueRoot", say.gameObject, "speakerText", Ui("Speaker", say).AddComponent<Text>(),
                "bodyText", Ui("Body", say).AddComponent<Text>(), "continueButton", Ui("Next", say).AddComponent<Button>(),
                "choiceRoot", ask.gameObject, "choicePromptText", Ui("Prompt", ask).AddComponent<Text>(),
                "optionAButton", Ui("A", ask).AddComponent<Button>(), "optionAText", Ui("A Text", ask).AddComponent<Text>(),
                "optionBButton", Ui("B", ask).AddComponent<Button>(), "optionBText", Ui("B Text", ask).AddComponent<Text>());
        }

        /// <summary>
        /// The steps are copied into a new list, which is assigned to the sequence's steps field.
        /// </summary>
        private static NarrativeSequence Sequence(params Step[] steps) =>
            ScriptableObject.CreateInstance<NarrativeSequence>().Set("steps", new List<Step>(steps));

        // The ending on a canvas child: black overlay with the two lines, credits panel with its content.
        private static GraduationSequence Ending(params object[] fields)
        {
            var canvas = Ui("Canvas");
            canvas.AddComponent<Canvas>();
            Transform overlay = Ui("Overlay", canvas.transform).transform, panel = Ui("CreditsPanel", canvas.transform).transform;
            var content = Ui("Content", panel);
            var all = new List<object>
            {
                "overlay", overlay.gameObject.AddComponent<CanvasGroup>(), "message", Ui("Line 1", overlay).AddComponent<Text>(),
                "secondMessage", Ui("Line 2", overlay).AddComponent<Text>(), "creditsPanel", panel.gameObject.AddComponent<CanvasGroup>(),
                "creditsContent", content.transform, "creditsText", content.AddComponent<Text>(),
            };
            // The caller's fields come after the built-in overlay and credits wiring, so a test
            // names only the timings and options it checks.
            all.AddRange(fields);
            return Ui("Ending", canvas.transform).Add<GraduationSequence>(all.ToArray());
        }

        // ---- C10 ----

        [Fact]
        public void C10_Cameras()
        {
            // The main camera carries the perspective rig; a second camera with CameraFollow2D is
            // built here as the 2D fallback.
            Transform her = Player().transform;
            Camera main = Camera.main;
            var rig = main.GetComponent<PerspectiveCameraRig2D>();
            var label = Ui("Mode").AddComponent<Text>();
            rig.Set("modeLabel", label);
            var follow = new GameObject("Follow Camera");
            follow.AddComponent<Camera>();
            follow.Add<CameraFollow2D>("target", her);
            var director = new GameObject("Cameras").Add<ProductionCameraDirector>("perspectiveCamera", main.gameObject, "followCamera", follow);
            // Adding the director must switch the follow camera off, leaving the perspective rig
            // in charge.
            Assert.False(follow.activeSelf);

            // The rig follows with look-ahead, 15 back and 3 up, in perspective.
            Seconds(1f);
            Vector3 cam = main.transform.position;
            // After a second the rig sits 1 to 2.7 ahead for look-ahead, within 0.3 of 3 above
            // her, and at z -15 to three decimals.
            Assert.InRange(cam.x - her.position.x, 1f, 2.7f);
            Assert.InRange(cam.y - her.position.y, 2.7f, 3.3f);
            Assert.Equal(-15f, cam.z, 3);
            Assert.False(main.orthographic);

            // Keys 1/2/3 pick the projection, H the fixed pitch.
            Press(Key.Digit1);
            // The projection changes on the key press itself, with no extra frames from the test.
            Assert.True(main.orthographic);
            Press(Key.Digit3);
            Press(Key.H);
            // After 3 and then H, the label shows mode 3 together with the H hint for the fixed
            // pitch.
            Assert.Equal("3  PERSPECTIVE HEIGHT-AWARE / H: FIXED PITCH", label.text);
            Press(Key.Digit2);
            Assert.Equal(PerspectiveCameraTestMode.PerspectiveFixed, rig.Mode);

            // A framing zone lifts and pulls back the rig while she is inside.
            var zone = Box("Framing", new Vector2(her.position.x + 9f, 2f), new Vector2(16f, 6f), true)
                .Add<CameraFramingZone2D>("perspectiveRig", rig, "followFallback", follow.GetComponent<CameraFollow2D>());
            Until(() => zone.PlayerInside);
            Seconds(1.5f);
            // 1.5 s inside raises the framing height to between 1.5 and 3 and pulls the camera
            // back past z -18, further out than its usual -15.
            Assert.InRange(rig.FramingHeight, 1.5f, 3f);
            Assert.True(main.transform.position.z < -18f);

            // C hands over to the 2D follow camera, framed higher inside the zone.
            Press(Key.C);
            // One press both clears PerspectiveActive and deactivates the main camera object.
            Assert.False(director.PerspectiveActive || main.gameObject.activeSelf);
            Seconds(0.8f);
            Assert.True(zone.PlayerInside);
            // Inside the zone the follow camera sits 3 to 3.5 above her, higher than its usual
            // 1.5, and at most 1.1 ahead.
            Assert.InRange(follow.transform.position.y - her.position.y, 3f, 3.5f);
            Assert.InRange(follow.transform.position.x - her.position.x, 0f, 1.1f);

            // Leaving restores the runner framing: 3 ahead, 1.5 up.
            Until(() => !zone.PlayerInside);
            Seconds(1f);
            Assert.InRange(follow.transform.position.y - her.position.y, 1.2f, 1.8f);
            Assert.InRange(follow.transform.position.x - her.position.x, 2f, 3.1f);
        }

        [Fact]
        public void HeightAwarePitchLooksDownOnlyInModeThree()
        {
            PlayerMotor2D motor = Player();
            var rig = Camera.main.GetComponent<PerspectiveCameraRig2D>();
            // Lets her settle, holds Space for 45 frames while keeping the highest pitch, then
            // waits a second so the next call also starts from the ground.
            float JumpPeakPitch()
            {
                Seconds(0.5f);
                float peak = rig.CurrentPitch;
                Press(Key.Space);
                for (int i = 0; i < 45; i++) { Engine.Frame(); peak = Mathf.Max(peak, rig.CurrentPitch); }
                Release(Key.Space);
                Seconds(1f);
                return peak;
            }
            // No mode is set before the first measurement, so the 1.5 to 4 band checks that the
            // rig's starting mode pitches down as she rises.
            Assert.InRange(JumpPeakPitch(), 1.5f, 4f);
            rig.SetMode(PerspectiveCameraTestMode.PerspectiveFixed);
            // In the fixed mode the pitch holds at 1 through the whole jump, to two decimals.
            Assert.Equal(1f, JumpPeakPitch(), 2);
        }

        [Fact]
        public void FollowCameraKeepsItsLeftLimitAndVerticalDeadZone()
        {
            var target = new GameObject("Target").transform;
            // The target is at the origin and the camera starts there too, below its aim, with a
            // left limit of 2.
            var cam = new GameObject("Camera").Add<CameraFollow2D>("target", target, "leftLimit", 2f);
            Seconds(1f);
            // Aims at max(leftLimit, x + 3), and at the near edge of the 0.2 dead zone round y + 1.5.
            Assert.Equal(3f, cam.transform.position.x, 1);
            Assert.Equal(1.3f, cam.transform.position.y, 1);
            target.position = new Vector3(-10f, -0.05f, 0f);
            Seconds(1f);
            // Target x -10 gives max(2, -7), so the left limit of 2 holds; the aim drops to 1.45,
            // only 0.15 from the camera, so y stays at 1.3 to three decimals.
            Assert.Equal(2f, cam.transform.position.x, 1);
            Assert.Equal(1.3f, cam.transform.position.y, 3);
            target.position = new Vector3(-10f, 2f, 0f);
            Seconds(1f);
            // Target y 2 aims at 3.5, and the camera rises to the lower dead-zone edge at 3.3.
            Assert.Equal(3.3f, cam.transform.position.y, 1);
        }

        // ---- C12 ----

        [Fact]
        public void C12_NarrativeSequences()
        {
            // Covers the whole C12 flow: dialogue, a timed wait, a choice with branch A taken,
            // then the stage, momentum, activation and animator steps, all started by the player
            // running into a sequence trigger.
            PlayerMotor2D motor = Player();
            var input = motor.GetComponent<PlayerInputRouter>();
            DialogueUIController ui = DialoguePanel();
            // Nest starts inactive so that the SetActive step has a visible effect; both objects
            // are reached by name through the runner's scene bindings.
            GameObject nest = new GameObject("Nest"), arch = new GameObject("Arch");
            nest.SetActive(false);
            var animator = arch.AddComponent<Animator>();
            var runner = new GameObject("Narrative").Add<NarrativeSequenceRunner>("sceneBindings",
                new List<NarrativeSceneBinding> { new NarrativeSceneBinding("Nest", nest), new NarrativeSceneBinding("Arch", arch) });
            var steps = new List<Kind>();
            runner.OnStepStarted += (kind, index) => steps.Add(kind);
            // Branch B would fire Sulk on the Arch animator, so the final check that Wave is the
            // only trigger also shows B never ran; branch A's line has a single space as its
            // speaker.
            var sequence = Sequence(Step.CreateDialogue("Mom", "Ready?"), Step.CreateWait(0.5f),
                Step.CreateChoice(new NarrativeChoice("Go?", "Yes", Sequence(Step.CreateDialogue(" ", "Then run.")),
                    "No", Sequence(Step.CreateAnimatorTrigger("Arch", "Sulk")))),
                Step.CreateSetStage(ScriptableObject.CreateInstance<StageProfile>().Set("stage", StageId.HighSchool)),
                Step.CreateSetMomentum(8f), Step.CreateSetActive("Nest", true), Step.CreateAnimatorTrigger("Arch", "Wave"));
            int fired = 0;
            var onTriggered = new UnityEngine.Events.UnityEvent();
            onTriggered.AddListener(() => fired++);
            Box("Talk", new Vector2(3f, 1f), new Vector2(1f, 3f), true)
                .Add<NarrativeSequenceTrigger2D>("sequence", sequence, "onTriggered", onTriggered);

            // She runs into the trigger: input locks, and the first line shows a frame later.
            Until(() => runner.IsRunning);
            // The trigger's onTriggered event is raised exactly once, and gameplay input is locked
            // as the run starts.
            Assert.Equal(1, fired);
            Assert.False(input.GameplayInputEnabled);
            // One frame passes before the panel shows the first line.
            Engine.Frame();
            Assert.Equal("Mom", Find<Text>("Speaker").text);
            Assert.Equal("Ready?", Find<Text>("Body").text);

            // Enter continues; after the wait the choice shows.
            Press(Key.Enter);
            // Enter hides the dialogue root, so GameObject.Find no longer returns it.
            Assert.Null(GameObject.Find("Dialogue"));
            // 0.6 s outlasts the 0.5 s wait.
            Seconds(0.6f);
            Assert.Equal("Go?", Find<Text>("Prompt").text);

            // Option A's button runs branch A, whose line has no speaker; Space continues it.
            Find<Button>("A").onClick.Invoke();
            Engine.Frame();
            Assert.Equal(0, ui.LastChoiceIndex);
            Assert.Equal("Then run.", Find<Text>("Body").text);
            // A speaker made only of a space hides the speaker text object.
            Assert.Null(GameObject.Find("Speaker"));
            Press(Key.Space);

            // The rest runs at once, and the run hands input back.
            Assert.False(runner.IsRunning);
            // Branch A's Dialogue is reported between Choice and SetStage, so OnStepStarted also
            // fires for steps inside a branch.
            Assert.Equal(new[] { Kind.Dialogue, Kind.Wait, Kind.Choice, Kind.Dialogue, Kind.SetStage, Kind.SetMomentum,
                Kind.SetGameObjectActive, Kind.AnimatorTrigger }, steps);
            Assert.Equal(StageId.HighSchool, Object.FindAnyObjectByType<StageRuntimeController>().CurrentStage);
            Assert.Equal(8f, motor.GetComponent<SpeedMomentumController>().CurrentSpeed, 3);
            Assert.True(nest.activeSelf);
            Assert.Equal(new[] { "Wave" }, animator.Triggers);
            Assert.True(input.GameplayInputEnabled);
        }

        [Fact]
        public void SequenceTriggerWaitsForItsStageAndABusyRunnerRefuses()
        {
            PlayerMotor2D motor = Player();
            var runtime = Object.FindAnyObjectByType<StageRuntimeController>();
            var runner = new GameObject("Narrative").AddComponent<NarrativeSequenceRunner>();
            var trigger = Box("Talk", new Vector2(50f, 1f), Vector2.one, true).Add<NarrativeSequenceTrigger2D>(
                "sequence", Sequence(Step.CreateWait(1f)), "requireStage", true, "requiredStage", StageId.HighSchool);
            var her = motor.GetComponent<Collider2D>();

            // A collider that is not hers is refused.
            Assert.False(trigger.TryTrigger(Box("Crate", new Vector2(30f, 5f), Vector2.one).GetComponent<Collider2D>()));
            // Her collider is refused too while the current stage is not HighSchool.
            Assert.False(trigger.TryTrigger(her));
            runtime.ApplyStage(ScriptableObject.CreateInstance<StageProfile>().Set("stage", StageId.HighSchool));
            Assert.True(trigger.TryTrigger(her));
            // The runner is busy with the one-second wait, so it refuses another sequence.
            Assert.False(runner.TryRun(Sequence()));
            Seconds(1.2f);
            Assert.False(runner.IsRunning);
            // Once the wait is over the runner is free, yet the trigger refuses her a second time,
            // while the runner still accepts an empty sequence.
            Assert.False(trigger.TryTrigger(her));
            Assert.True(runner.TryRun(Sequence()));
        }

        [Fact]
        public void CancelledChoiceEntersNoBranchAndRestoresTheInputItFound()
        {
            PlayerMotor2D motor = Player();
            var input = motor.GetComponent<PlayerInputRouter>();
            DialogueUIController ui = DialoguePanel();
            var runner = new GameObject("Narrative").AddComponent<NarrativeSequenceRunner>();
            var branch = Sequence(Step.CreateSetMomentum(9f));
            // Input is off before the run, so the end state shows whether the runner restores the
            // input it found or always turns it on.
            input.SetGameplayInputEnabled(false);
            // Both options lead to the same branch, which sets momentum to 9, so entering any
            // branch would show in the speed.
            runner.TryRun(Sequence(Step.CreateChoice(new NarrativeChoice("?", "A", branch, "B", branch))));
            Engine.Frame();
            Assert.True(ui.IsWaitingForChoice);

            // A click on the frame the choice opens is the click that opened it: ignored.
            Find<Button>("B").onClick.Invoke();
            Assert.True(ui.IsWaitingForChoice);
            // Cancelled while the choice is waiting: 0.2 s later the runner has stopped, no option
            // is recorded (-1) and the choice root is hidden.
            runner.Cancel();
            Seconds(0.2f);
            Assert.False(runner.IsRunning);
            Assert.Equal(-1, ui.LastChoiceIndex);
            Assert.Null(GameObject.Find("Choice"));
            Assert.NotEqual(9f, motor.GetComponent<SpeedMomentumController>().CurrentSpeed);
            Assert.False(input.GameplayInputEnabled);
        }

        [Fact]
        public void WithoutAPanelLinesAreSkippedAndWaitsRunInUnscaledTime()
        {
            PlayerMotor2D motor = Player();
            // No DialogueUIController exists here, so the dialogue step is skipped rather than
            // waiting for a click.
            var runner = new GameObject("Narrative").AddComponent<NarrativeSequenceRunner>();
            // With timeScale at zero, scaled time stands still, so the wait can only end on
            // unscaled time.
            Time.timeScale = 0f;
            runner.TryRun(Sequence(Step.CreateDialogue("A", "B"), Step.CreateWait(0.5f), Step.CreateSetMomentum(7f)));
            Seconds(0.3f);
            // 0.3 s is short of the 0.5 s wait; by 0.6 s it has ended and the SetMomentum step
            // after it has set 7.
            Assert.True(runner.IsRunning);
            Seconds(0.3f);
            Assert.False(runner.IsRunning);
            Assert.Equal(7f, motor.GetComponent<SpeedMomentumController>().CurrentSpeed);
        }

        // ---- C13 ----

        [Fact]
        public void C13_Ending()
        {
            PlayerMotor2D motor = Player();
            Camera main = Camera.main;
            var input = motor.GetComponent<PlayerInputRouter>();
            // PlayableCredits with main as the gameplay camera: a 1 s viewport blend, credits
            // starting 0.5 s later and lasting 2 s, a 0.5 s hold, then a 0.5 s fade and 1 s
            // between the two lines.
            var ending = Ending("style", GraduationSequence.Style.PlayableCredits, "gameplayCameras", new[] { main },
                "credits", "Rabbit\nPencil\nYou", "viewportBlendSeconds", 1f, "creditsDelay", 0.5f, "creditsSeconds", 2f,
                "holdAfterCredits", 0.5f, "fadeDuration", 0.5f, "holdBetween", 1f);
            CanvasGroup overlay = Find<CanvasGroup>("Overlay"), panel = Find<CanvasGroup>("CreditsPanel");
            Text line1 = Find<Text>("Line 1"), line2 = Find<Text>("Line 2");
            // The overlay and the credits panel both start fully transparent.
            Assert.Equal(0f, overlay.alpha + panel.alpha);

            // Reaching the graduation trigger starts the ending.
            Box("Graduation", new Vector2(3f, 1f), new Vector2(1f, 3f), true)
                .Add<NarrativeStageTrigger2D>("stage", StageId.Graduation, "graduationSequence", ending);
            Until(() => ending.Started);
            Assert.False(line1.enabled);

            // The frame shrinks to the upper part, the panel fills the rest, and the credits roll.
            Seconds(1.1f);
            // After 1.1 s, past the 1 s blend, the camera renders only the top 62 percent of the
            // screen, and the opaque credits panel is anchored up to 0.38, filling the strip below
            // it.
            Assert.Equal(new Rect(0f, 0.38f, 1f, 0.62f), main.rect);
            Assert.Equal(1f, panel.alpha);
            Assert.Equal(0.38f, ((RectTransform)panel.transform).anchorMax.y, 3);
            Assert.Equal("Rabbit\nPencil\nYou", Find<Text>("Content").text);
            Seconds(1.5f);
            // 1.5 s later the content has scrolled up to an anchored y between 100 and 500.
            Assert.InRange(((RectTransform)GameObject.Find("Content").transform).anchoredPosition.y, 100f, 500f);
            Until(() => ending.CreditsFinished);

            // She runs out of the still frame with input locked.
            Until(() => ending.CameraReleased);
            Vector3 still = main.transform.position;
            // The rig is disabled on release, so the camera holds still while she runs on.
            Assert.False(main.GetComponent<PerspectiveCameraRig2D>().enabled);
            Seconds(0.5f);
            // She runs at 3, compared to zero decimals, with gameplay input still off.
            Assert.Equal(3f, motor.Body.linearVelocity.x, 0);
            Assert.False(input.GameplayInputEnabled);
            Until(() => ending.PlayerLeftFrame);
            // She counts as out of frame only past 1.08 in viewport x, beyond the right edge, and
            // the camera has not moved.
            Assert.True(main.WorldToViewportPoint(motor.transform.position).x > 1.08f);
            Assert.Equal(still, main.transform.position);

            // Black falls behind her, then the two lines, one after the other.
            Seconds(0.6f);
            // 0.6 s outlasts the 0.5 s fade: the overlay is opaque, she has stopped and the first
            // line shows.
            Assert.Equal(1f, overlay.alpha);
            Assert.Equal(0f, motor.Body.linearVelocity.x, 1);
            Assert.True(line1.enabled);
            Assert.Equal("PLAYER ONE CONNECTED", line1.text);
            Assert.False(line2.enabled);
            Assert.False(ending.Finished);
            // After the 1 s holdBetween the second line appears and the ending reports Finished.
            Seconds(1f);
            Assert.True(line2.enabled && ending.Finished);
            Assert.Equal("Good luck, protagonist.", line2.text);
        }

        [Fact]
        public void FadeToBlackEndsTheRunAndRunsOnUnscaledTime()
        {
            PlayerMotor2D motor = Player();
            // endGameplay stops her run and input; the fade, the gap between lines and the final
            // hold are 1 s each, and clearAtEnd hides the lines at the end.
            var ending = Ending("endGameplay", true, "fadeDuration", 1f, "holdBetween", 1f, "holdAfter", 1f, "clearAtEnd", true);
            Text line1 = Find<Text>("Line 1"), line2 = Find<Text>("Line 2");
            Time.timeScale = 0f;
            ending.PlayEnding();
            Seconds(0.5f);
            // Halfway through the 1 s fade, on unscaled time, the overlay alpha is near 0.5.
            Assert.InRange(Find<CanvasGroup>("Overlay").alpha, 0.4f, 0.6f);
            Assert.Equal(0f, motor.AutoRunWeight);
            Assert.False(motor.GetComponent<PlayerInputRouter>().GameplayInputEnabled);
            // The first line is already on during the fade; the second waits.
            Assert.True(line1.enabled);
            Assert.False(line2.enabled);
            // At 2.1 s, past fade plus holdBetween, the second line is on but the 1 s hold is not
            // over.
            Seconds(1.6f);
            Assert.True(line2.enabled);
            Assert.False(ending.Finished);
            Seconds(1f);
            Assert.True(ending.Finished);
            // At 3.1 s the ending has finished, cleared both lines and left the overlay black; no
            // credits ran.
            Assert.False(line1.enabled || line2.enabled || ending.CreditsFinished);
            Assert.Equal(1f, Find<CanvasGroup>("Overlay").alpha);
        }

        [Fact]
        public void EndingShowsItsOwnHiddenObjectButNotUnderAHiddenCanvas()
        {
            var ending = Ending("fadeDuration", 0f);
            Transform canvas = ending.transform.parent;
            ending.gameObject.SetActive(false);
            canvas.gameObject.SetActive(false);
            // Under an inactive canvas PlayEnding does not start the ending.
            ending.PlayEnding();
            Assert.False(ending.Started);
            canvas.gameObject.SetActive(true);
            // With the canvas active, PlayEnding activates its own hidden object and starts.
            ending.PlayEnding();
            Assert.True(ending.Started && ending.gameObject.activeSelf);
            // A fade of zero lets the ending finish within the 3 s.
            Seconds(3f);
            // PlayEnding does not restart a started ending; Play does.
            ending.PlayEnding();
            Assert.True(ending.Finished);
            ending.Play();
            Assert.False(ending.Finished);

            // Play On Enable starts it as soon as it is enabled.
            var second = Ending("playOnEnable", true);
            // Add enables the component, and playOnEnable starts the ending then, with no further
            // call.
            Assert.True(second.Started);
        }

        // ---- C14 ----

        [Fact]
        public void C14_MemoryFragments()
        {
            PlayerMotor2D motor = Player();
            // A trigger box 4 ahead of her, with a child Surface renderer whose _BaseColor starts
            // black so the glow can be read back.
            var fragment = Box("Fragment", new Vector2(4f, 1f), new Vector2(1f, 2f), true);
            var surface = new GameObject("Surface");
            surface.transform.SetParent(fragment.transform, false);
            var renderer = surface.AddComponent<Renderer>();
            renderer.sharedMaterial = new Material(new Shader());
            renderer.sharedMaterial.SetColor("_BaseColor", Color.black);
            var plant = new GameObject("Plant");
            // The plant is listed for reveal and is checked inactive before her touch; the lit
            // colour is white and the flare lasts 1 s.
            var memory = fragment.Add<MemoryFragment2D>("revealOnTouch", new[] { plant }, "litColor", Color.white, "flareTime", 1f);
            var touched = new List<MemoryFragment2D>();
            // AnyTouched is static, so it reports touches from any fragment.
            MemoryFragment2D.AnyTouched += touched.Add;
            Assert.False(plant.activeSelf);

            // Her touch flares it and reveals the plant.
            Until(() => memory.Touched);
            Assert.Same(memory, Assert.Single(touched));
            Assert.True(plant.activeSelf);
            Engine.Frame();
            // A frame after the touch the scale is between 1.3 and 1.35, and the colour read back
            // through the renderer's property block is near the white lit colour.
            Assert.InRange(fragment.transform.localScale.x, 1.3f, 1.35f);
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            Assert.InRange(block.GetColor("_BaseColor").r, 0.95f, 1f);

            // Then it settles at 1.08 and the settled glow, and stops.
            Seconds(1.1f);
            // After 1.1 s, past the 1 s flare, the scale settles at 1.08 and red at 0.45, and the
            // component has disabled itself.
            Assert.Equal(1.08f, fragment.transform.localScale.x, 3);
            renderer.GetPropertyBlock(block);
            Assert.Equal(0.45f, block.GetColor("_BaseColor").r, 3);
            Assert.False(memory.enabled);
        }

        [Fact]
        public void OnlyHerFirstTouchCounts()
        {
            PlayerMotor2D motor = Player();
            // With no auto-run she stands still, so only the moves below put her in the fragment.
            motor.AutoRunWeight = 0f;
            var memory = Box("Fragment", new Vector2(20f, 1f), new Vector2(3f, 2f), true).AddComponent<MemoryFragment2D>();
            int count = 0;
            MemoryFragment2D.AnyTouched += m => count++;
            // A crate with a Rigidbody2D is dropped over the fragment; after a second the fragment
            // must still not count as touched.
            var crate = Box("Crate", new Vector2(21.2f, 3f), Vector2.one);
            crate.AddComponent<Rigidbody2D>();
            Seconds(1f);
            Assert.False(memory.Touched);
            // In, out and in again.
            foreach (float x in new[] { 19.5f, 10f, 19.5f }) { motor.transform.position = new Vector3(x, 0.8f, 0f); Seconds(0.1f); }
            Assert.True(memory.Touched);
            Assert.Equal(1, count);
        }

        // ---- C15 ----

        [Fact]
        public void C15_PaceCompanion()
        {
            Transform her = Player().transform;
            var bird = new GameObject("Bird");
            bird.transform.position = new Vector3(-5f, 4f, 0f);
            // The bird keeps the default release, with a start line at 2 and a release line at 8.
            bird.Add<PaceCompanion>("player", her, "startX", 2f, "releaseX", 8f);
            var pencil = new GameObject("Pencil");
            pencil.transform.position = new Vector3(12f, 0.8f, 0f);
            // The pencil leads with an offset of 3, starting at 2 and released at 14.
            var lead = pencil.Add<PaceCompanion>("player", her, "release", PaceCompanion.Release.Lead, "offset", new Vector3(3f, 0f, 0f),
                "startX", 2f, "releaseX", 14f);

            // Both wait for the start line.
            Seconds(0.2f);
            // Until she reaches x 2, both stay exactly where they were placed.
            Assert.Equal(new Vector3(-5f, 4f, 0f), bird.transform.position);
            Assert.Equal(new Vector3(12f, 0.8f, 0f), pencil.transform.position);

            // The vanishing one keeps pace beside her, swaying, until the release line.
            Until(() => her.position.x >= 6f);
            Vector3 p = bird.transform.position;
            // The bird keeps 2.2 to 3.5 behind her, at her height to the nearest unit and at z
            // 1.2; the band allows for the sway.
            Assert.InRange(p.x - her.position.x, -3.5f, -2.2f);
            Assert.Equal(her.position.y, p.y, 0);
            Assert.Equal(1.2f, p.z, 1);
            Until(() => her.position.x >= 8.1f);
            // Past the release line at 8 the bird is deactivated.
            Assert.False(bird.activeSelf);

            // The leading one runs ahead up to the release line, where she catches it and carries it.
            Assert.InRange(pencil.transform.position.x - her.position.x, 1f, 3f);
            Until(() => her.position.x >= 12.9f);
            // Near the line the pencil's x stays between 13.5 and 14, so it does not pass its
            // release line.
            Assert.InRange(pencil.transform.position.x, 13.5f, 14f);
            Until(() => lead.Carried);
            // She catches it while 13.1 to 13.3, short of the line at 14, and it shrinks to 0.45.
            Assert.InRange(her.position.x, 13.1f, 13.3f);
            Assert.Equal(0.45f, pencil.transform.localScale.x, 3);
            Seconds(1f);
            // A second later it rides at her position plus (0.25, 0.55, -0.3), compared with the
            // approximate Vector3 equality.
            Assert.Equal(her.position + new Vector3(0.25f, 0.55f, -0.3f), pencil.transform.position);
        }

        [Fact]
        public void AnchorsReplaceTheStartAndReleaseLines()
        {
            Transform her = Player().transform;
            var pencil = new GameObject("Pencil");
            // Anchors at x 5 and 7 stand in for the start and release lines, so the releaseX of
            // 100 has no effect.
            var lead = pencil.Add<PaceCompanion>("player", her, "release", PaceCompanion.Release.Lead,
                "startAnchor", Anchor("Start", 5f), "releaseAnchor", Anchor("Release", 7f), "releaseX", 100f);
            // Adding the component already places the pencil at x 3.8.
            Assert.Equal(3.8f, pencil.transform.position.x, 3);
            Until(() => lead.Carried, 3f);
            // Caught within 3 s with her at 6.1 to 6.3, short of the anchor at 7, much as with the
            // plain lines.
            Assert.InRange(her.position.x, 6.1f, 6.3f);
        }

        // ---- C16 ----

        [Fact]
        public void C16_AmbientMover()
        {
            var cloud = new GameObject("Cloud");
            cloud.transform.position = new Vector3(1f, 5f, 0f);
            // Moves 2 per second along x and loops after 10 units from where it started.
            cloud.Add<AmbientMover>("velocity", new Vector3(2f, 0f, 0f), "loopDistance", 10f);
            Seconds(2f);
            // 2 s gives 4 travelled: 1 + 4 = 5.
            Assert.Equal(5f, cloud.transform.position.x, 1);
            // Past the loop distance it snaps back: 12 travelled is 2 from the origin.
            Seconds(4f);
            // 1 + 2 = 3, and the y of 5 is untouched by a move along x.
            Assert.Equal(3f, cloud.transform.position.x, 1);
            Assert.Equal(5f, cloud.transform.position.y);
        }

        [Fact]
        public void AmbientMoverPingPongsRunsOnAndBobsInItsParent()
        {
            var sky = new GameObject("Sky");
            sky.transform.position = new Vector3(100f, 0f, 0f);
            // Each mover is a child of the sky at world x 100 with a local position of zero.
            GameObject Mover(params object[] fields)
            {
                var go = new GameObject("Mover");
                go.transform.SetParent(sky.transform, false);
                go.Add<AmbientMover>(fields);
                return go;
            }
            // pingPong moves down at 2 per second, forever has a loopDistance of 0, and bob has no
            // velocity, only a bob of amplitude 0.5 at frequency 1.
            var pingPong = Mover("velocity", new Vector3(0f, -2f, 0f), "pingPong", true);
            var forever = Mover("velocity", new Vector3(2f, 0f, 0f), "loopDistance", 0f);
            var bob = Mover("velocity", Vector3.zero, "bobAmplitude", 0.5f, "bobFrequency", 1f);
            Seconds(6f);
            // 12 units travelled in 6 s but only 8 below its start, so it has turned back.
            Assert.Equal(-8f, pingPong.transform.localPosition.y, 1);
            // 100 + 2 × 6 = 112: a loopDistance of 0 never wraps, and the movement adds to the
            // parent's offset.
            Assert.Equal(112f, forever.transform.position.x, 1);
            var ys = new List<float>();
            // Over 60 frames its local y must reach both -0.5 and 0.5, to two decimals.
            for (int i = 0; i < 60; i++) { Engine.Frame(); ys.Add(bob.transform.localPosition.y); }
            Assert.Equal(-0.5f, ys.Min(), 2);
            Assert.Equal(0.5f, ys.Max(), 2);
        }

        // ---- C17 ----

        [Fact]
        public void C17_JumpArcCheck()
        {
            // Her own tuning: 2.8 high in 0.55 s, 4 m/s design speed, 0.65 air control, 0.8 wide.
            PlayerMotor2D motor = Player();
            // Checks a gap of the given height and width against her tuning read from the motor;
            // the final 0.8 is her width.
            bool Jumpable(float height, float width) => JumpArcValidator.IsSafelyJumpable(height, width,
                motor.JumpHeight, motor.TimeToApex, motor.MinimumJumpDesignSpeed, motor.AirControl, 0.8f);
            // 1.5 high and 1 wide passes; 2.5 high fails though it is under her 2.8 jump height,
            // and 1.5 wide fails at the lower height.
            Assert.True(Jumpable(1.5f, 1f));
            Assert.False(Jumpable(2.5f, 1f));
            Assert.False(Jumpable(1.5f, 1.5f));
        }
    }
}
