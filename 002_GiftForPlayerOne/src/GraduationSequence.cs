using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GiftForPlayerOne
{
    /// <summary>
    /// The final card, in two styles.
    /// FadeToBlack: black fades in, then the two lines appear one after another — a silent gift.
    /// PlayableCredits: the stage frame shrinks into the upper part of the screen and the player
    /// runs on alone, in place, while the credits roll in the lower part. After a moment the player
    /// runs out of the frame and the same two final lines follow the leaving body in silence.
    /// The cast credits themselves stay out of this component — it only rolls the clip it is given
    /// and reports CreditsFinished.
    /// Attach to a disabled, full-screen canvas child and enable that child at the level-select press;
    /// do NOT assign it to the control gate, or it will never be shown. PlayOnEnable also works.
    /// </summary>
    public sealed class GraduationSequence : MonoBehaviour
    {
        public enum Style { FadeToBlack, PlayableCredits }

        /// <summary>
        /// Set by Play before the coroutine starts, and reset to false when the object cannot run
        /// coroutines, so a later PlayEnding can try again.
        /// </summary>
        public bool Started { get; private set; }
        public bool Finished { get; private set; }
        /// <summary>
        /// Set once the scroll reaches its end, before the hold and the run-out; it never turns
        /// true in FadeToBlack.
        /// </summary>
        public bool CreditsFinished { get; private set; }
        /// <summary>
        /// True once every PerspectiveCameraRig2D and CameraFollow2D in the scene has been
        /// disabled; the frame then stays where it was.
        /// </summary>
        public bool CameraReleased { get; private set; }
        /// <summary>
        /// Also set when the maxRunOutSeconds limit runs out, so it does not prove the body crossed
        /// leaveFrameAtViewportX.
        /// </summary>
        public bool PlayerLeftFrame { get; private set; }

        [SerializeField] private Style style;

        [Header("Final card")]
        [Tooltip("Full-screen black; its alpha is driven here (it stays invisible until the final card).")]
        [SerializeField] private CanvasGroup overlay;
        [SerializeField] private Text message;
        [SerializeField, Min(0f)] private float fadeDuration = 0.7f;
        [SerializeField] private bool playOnEnable;
        [Tooltip("FadeToBlack only: stop the run and lock gameplay input when the ending starts.")]
        [SerializeField] private bool endGameplay;
        [Tooltip("Black silence before the first line.")]
        [SerializeField, Min(0f)] private float silenceBefore;
        [SerializeField] private string connectedText = "PLAYER ONE CONNECTED";
        [SerializeField] private Text secondMessage;
        [SerializeField] private string secondText = "Good luck, protagonist.";
        [Tooltip("Pause between the first and the second line.")]
        [SerializeField, Min(0f)] private float holdBetween = 2.5f;
        [Tooltip("FadeToBlack only: pause after the last line before the screen goes fully black (with Clear At End).")]
        [SerializeField, Min(0f)] private float holdAfter = 3f;
        [SerializeField] private bool clearAtEnd;

        [Header("Playable credits")]
        [Tooltip("Gameplay cameras to shrink. Empty = the cameras of the scene's camera rigs.")]
        [SerializeField] private Camera[] gameplayCameras;
        [Tooltip("Gameplay frame during the credits (normalized screen rect: x, y, width, height).")]
        [SerializeField] private Rect creditsViewport = new Rect(0f, 0.38f, 1f, 0.62f);
        [SerializeField, Min(0.01f)] private float viewportBlendSeconds = 2.5f;
        [Tooltip("Pause after the frame has shrunk before the credits start rolling.")]
        [SerializeField, Min(0f)] private float creditsDelay = 1f;
        [Tooltip("Lower panel under the gameplay frame (its top follows the frame's bottom edge).")]
        [SerializeField] private CanvasGroup creditsPanel;
        [SerializeField] private RectTransform creditsContent;
        [SerializeField] private Text creditsText;
        [SerializeField, Min(1f)] private float creditsSeconds = 45f;
        [Tooltip("Pause after the last credit line has scrolled away, before the run is taken over.")]
        [SerializeField, Min(0f)] private float holdAfterCredits = 1.5f;
        [Tooltip("Run speed while she runs out of the still frame.")]
        [SerializeField, Min(0.5f)] private float runOutSpeed = 3f;
        [Tooltip("Viewport X (0 = left edge, 1 = right edge of the frame) past which she has left the frame.")]
        [SerializeField] private float leaveFrameAtViewportX = 1.08f;
        [Tooltip("Safety: the final card comes at the latest after this many seconds of running out.")]
        [SerializeField, Min(1f)] private float maxRunOutSeconds = 20f;
        [TextArea(6, 30)]
        [SerializeField] private string credits;

        private Coroutine routine;
        /// <summary>
        /// Cached by the first EndGameplay call; while either of these is set, LateUpdate reapplies
        /// the held state every frame.
        /// </summary>
        private PlayerMotor2D endedMotor;
        private PlayerInputRouter endedInput;
        private float heldRunWeight;
        /// <summary>
        /// Negative means "leave momentum alone"; only a positive value is pushed into
        /// SpeedMomentumController.
        /// </summary>
        private float heldSpeed = -1f;

        private void Awake()
        {
            if (overlay != null)
            {
                // Starts transparent, so the overlay can sit active in the canvas without covering
                // gameplay before the ending.
                overlay.alpha = 0f;
            }

            if (creditsPanel != null)
            {
                creditsPanel.alpha = 0f;
            }
        }

        private void OnEnable()
        {
            // The Started check stops a disable and re-enable from replaying the ending.
            if (playOnEnable && !Started)
            {
                Play();
            }
        }

        /// <summary>
        /// Idempotent entry point: a second call while Started is true does nothing, unlike Play,
        /// which restarts.
        /// </summary>
        public void PlayEnding()
        {
            if (Started)
            {
                return;
            }

            Play();
        }

        /// <summary>
        /// Restarts from scratch if already running; CreditsFinished, CameraReleased and
        /// PlayerLeftFrame are not reset here.
        /// </summary>
        public void Play()
        {
            Started = true;
            if (!gameObject.activeSelf)
            {
                // A child left inactive in the hierarchy: enabling the component alone would never
                // start the coroutine, and the level select would stay blocked — show it on demand.
                gameObject.SetActive(true);
            }

            if (!isActiveAndEnabled)
            {
                // Parent or canvas hidden: enabling here would only trigger OnEnable later and
                // start the coroutine then — Started and LevelSelect.Applying would stay blocked.
                Debug.LogWarning(name + ": ending presentation cannot start, its canvas / parent is inactive.", this);
                Started = false;
                return;
            }

            if (routine != null)
            {
                // Only one ending coroutine may run, or two of them would fight over overlay alpha
                // and camera rects.
                StopCoroutine(routine);
            }

            Finished = false;
            routine = StartCoroutine(style == Style.PlayableCredits ? PlayableCredits() : FadeToBlack());
        }

        private IEnumerator FadeToBlack()
        {
            if (endGameplay)
            {
                // Run weight 0 with no speed: the player stops, and input stays locked every frame
                // from LateUpdate.
                EndGameplay(0f);
            }

            // Line one only gets its own screen when there is silence before it; otherwise it
            // already shows under the first fade frames, as it always has.
            bool delayed = silenceBefore > 0f;
            // With no silence the first line is on before the fade starts, so it fades in together
            // with the black.
            ShowLine(message, connectedText, !delayed);
            ShowLine(secondMessage, secondText, false);

            // The FadeToBlack timings use unscaled time, so a timeScale of 0 cannot freeze the
            // ending.
            yield return FadeOverlay(true);

            if (delayed)
            {
                yield return Wait(silenceBefore, true);
                ShowLine(message, connectedText, true);
            }

            // With no second Text, holdBetween is skipped entirely instead of waiting in front of
            // nothing.
            if (secondMessage != null)
            {
                yield return Wait(holdBetween, true);
                ShowLine(secondMessage, secondText, true);
            }

            if (clearAtEnd)
            {
                yield return Wait(holdAfter, true);
                // Only the Text components are hidden; the overlay stays fully black.
                if (message != null)
                {
                    message.enabled = false;
                }

                if (secondMessage != null)
                {
                    secondMessage.enabled = false;
                }
            }

            Finish();
        }

        private IEnumerator PlayableCredits()
        {
            // Black is not part of this ending: the lines fade onto the gameplay scene itself.
            ShowLine(message, connectedText, false);
            ShowLine(secondMessage, secondText, false);
            if (overlay != null)
            {
                overlay.alpha = 0f;
            }

            Camera[] cameras = ResolveCameras();
            // The original rects are captured once so the blend always lerps from the same start,
            // not from a half-shrunk rect.
            Rect[] fullRects = new Rect[cameras.Length];
            for (int i = 0; i < cameras.Length; i++)
            {
                fullRects[i] = cameras[i].rect;
            }

            RectTransform panelRect = creditsPanel != null ? (RectTransform)creditsPanel.transform : null;
            if (creditsPanel != null && !creditsPanel.gameObject.activeSelf)
            {
                creditsPanel.gameObject.SetActive(true);
            }
            if (creditsText != null)
            {
                creditsText.text = credits;
            }

            // The player keeps running while the frame narrows — nothing has been taken away yet.
            for (float t = 0f; t < viewportBlendSeconds; t += Time.deltaTime)
            {
                // t / viewportBlendSeconds stays below 1 inside the loop; the call after the loop
                // lands the exact end state.
                float k = Mathf.SmoothStep(0f, 1f, t / viewportBlendSeconds);
                ApplyFrame(cameras, fullRects, panelRect, k);
                yield return null;
            }
            ApplyFrame(cameras, fullRects, panelRect, 1f);
            // The PlayableCredits waits use scaled time, unlike FadeToBlack, so they follow the
            // running game.
            yield return Wait(creditsDelay, false);

            // The panel is not a clipping viewport: the text is taller than the panel and moves behind
            // its opaque fill, so the fixed window only reads as a scrolling clip.
            if (creditsContent != null && panelRect != null)
            {
                // At least 1 keeps the scroll distance positive when the panel layout has not been
                // sized yet.
                float panelHeight = Mathf.Max(1f, panelRect.rect.height);
                float textHeight = creditsText != null ? creditsText.preferredHeight : 0f;
                if (textHeight < 1f)
                {
                    // Fallback of 44 units per line when the Text reports no height; for example
                    // 10 lines give 440.
                    textHeight = Mathf.Max(1, (credits ?? string.Empty).Split('\n').Length) * 44f;
                }
                creditsContent.sizeDelta = new Vector2(creditsContent.sizeDelta.x, textHeight);
                for (float t = 0f; t < creditsSeconds; t += Time.deltaTime)
                {
                    // The scroll runs from 0 to panel + text height, so the last line has cleared
                    // the top. For example a 300 panel and 900 of text scroll 1200 units over
                    // creditsSeconds.
                    SetScroll(Mathf.Lerp(0f, panelHeight + textHeight, t / creditsSeconds));
                    yield return null;
                }
                SetScroll(panelHeight + textHeight); // the last line fully out of sight before the hold
            }
            else
            {
                yield return Wait(creditsSeconds, false);
            }

            CreditsFinished = true;
            yield return Wait(holdAfterCredits, false);

            // The run goes first, while the frame is still on screen: she is never left standing
            // and the camera is never released while she is running.
            EndGameplay(1f, runOutSpeed);
            // The viewport camera is picked before the follow scripts are released, so it is still
            // the one that framed the player.
            Camera frame = FrameCamera(cameras);
            ReleaseCameraFollow();
            CameraReleased = true;
            // Scaled time: a paused game would also pause this safety limit.
            for (float t = 0f; t < maxRunOutSeconds; t += Time.deltaTime)
            {
                // With no motor or no camera the check never passes, and the loop just runs for
                // maxRunOutSeconds.
                if (endedMotor != null && frame != null
                    && frame.WorldToViewportPoint(endedMotor.transform.position).x > leaveFrameAtViewportX)
                {
                    break;
                }

                yield return null;
            }
            PlayerLeftFrame = true;
            // Zero run weight stops the body once it has left the frame or the limit has passed.
            EndGameplay(0f);

            // Nothing is taken away any more: the still world goes to black behind the leaving body.
            yield return FadeOverlay(false);
            if (silenceBefore > 0f)
            {
                yield return Wait(silenceBefore, false);
            }

            ShowLine(message, connectedText, true);
            if (secondMessage != null)
            {
                yield return Wait(holdBetween, false);
                ShowLine(secondMessage, secondText, true);
            }

            Finish();
        }

        private void SetScroll(float y)
        {
            creditsContent.anchoredPosition = new Vector2(creditsContent.anchoredPosition.x, y);
        }

        /// <summary>
        /// k runs from 0 to 1 and drives the camera rects, the panel alpha and the panel height
        /// together.
        /// </summary>
        private void ApplyFrame(Camera[] cameras, Rect[] fullRects, RectTransform panelRect, float k)
        {
            for (int i = 0; i < cameras.Length; i++)
            {
                if (cameras[i] != null)
                {
                    cameras[i].rect = LerpRect(fullRects[i], creditsViewport, k);
                }
            }

            if (creditsPanel != null)
            {
                creditsPanel.alpha = k;
            }

            if (panelRect == null)
            {
                return;
            }

            // The panel's top edge follows the frame's bottom edge (canvas-normalized = viewport y).
            panelRect.anchorMin = Vector2.zero;
            // The anchor top goes from 0 up to the frame's yMin; this treats canvas-normalized
            // height as equal to viewport y.
            panelRect.anchorMax = new Vector2(1f, Mathf.Lerp(0f, creditsViewport.yMin, k));
            // Zero offsets make the panel fill its anchors exactly, whatever sizes the prefab was
            // authored with.
            panelRect.offsetMin = Vector2.zero;
            panelRect.offsetMax = Vector2.zero;
        }

        private static Rect LerpRect(Rect a, Rect b, float k)
        {
            return new Rect(
                Mathf.Lerp(a.x, b.x, k),
                Mathf.Lerp(a.y, b.y, k),
                Mathf.Lerp(a.width, b.width, k),
                Mathf.Lerp(a.height, b.height, k));
        }

        /// <summary>
        /// Inspector cameras win; otherwise the cameras on rigs and follow scripts are used, and
        /// the main camera is the last resort.
        /// </summary>
        private Camera[] ResolveCameras()
        {
            if (gameplayCameras != null && gameplayCameras.Length > 0)
            {
                return gameplayCameras;
            }

            // The camera rigs own the gameplay cameras (one in 2D mode, left and right eye in 3D):
            // resolve them ourselves so Tip 0 (lite 2D) still packs every camera into the frame.
            var found = new System.Collections.Generic.List<Camera>();
            foreach (PerspectiveCameraRig2D rig in Object.FindObjectsByType<PerspectiveCameraRig2D>(FindObjectsInactive.Include))
            {
                if (rig.TryGetComponent(out Camera rigCamera))
                {
                    // A camera carrying both components is added twice; setting its rect twice
                    // does no harm.
                    found.Add(rigCamera);
                }
            }

            foreach (CameraFollow2D follow in Object.FindObjectsByType<CameraFollow2D>(FindObjectsInactive.Include))
            {
                if (follow.TryGetComponent(out Camera followCamera))
                {
                    found.Add(followCamera);
                }
            }

            if (found.Count == 0 && Camera.main != null)
            {
                found.Add(Camera.main);
            }

            return found.ToArray();
        }

        /// <summary>
        /// The first active camera, or the main camera when none is active; this can be null.
        /// </summary>
        private static Camera FrameCamera(Camera[] cameras)
        {
            foreach (Camera c in cameras)
            {
                if (c != null && c.isActiveAndEnabled)
                {
                    return c;
                }
            }

            return Camera.main;
        }

        private static void ReleaseCameraFollow()
        {
            foreach (PerspectiveCameraRig2D rig in Object.FindObjectsByType<PerspectiveCameraRig2D>(FindObjectsInactive.Include))
            {
                rig.enabled = false;
            }

            foreach (CameraFollow2D follow in Object.FindObjectsByType<CameraFollow2D>(FindObjectsInactive.Include))
            {
                follow.enabled = false;
            }
        }

        /// <summary>
        /// Always fades from 0 to 1; the flag picks unscaled or scaled time.
        /// </summary>
        private IEnumerator FadeOverlay(bool unscaled)
        {
            if (overlay != null && !overlay.gameObject.activeSelf)
            {
                overlay.gameObject.SetActive(true);
            }

            // With a fadeDuration of 0 the loop is skipped and the alpha jumps straight to 1.
            for (float t = 0f; t < fadeDuration; t += unscaled ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                if (overlay != null)
                {
                    overlay.alpha = Mathf.Clamp01(t / fadeDuration);
                }

                yield return null;
            }

            if (overlay != null)
            {
                overlay.alpha = 1f;
            }
        }

        private static void ShowLine(Text line, string text, bool visible)
        {
            if (line == null)
            {
                return;
            }

            line.text = text;
            // The text is assigned even while hidden, so a later reveal only has to toggle
            // enabled.
            line.enabled = visible;
        }

        private void Finish()
        {
            Finished = true;
            routine = null;
        }

        private static IEnumerator Wait(float seconds, bool unscaled)
        {
            // A zero or negative duration returns without yielding a frame.
            for (float t = 0f; t < seconds; t += unscaled ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                yield return null;
            }
        }

        /// <summary>
        /// A run weight of 1 with runOutSpeed keeps her running; 0 stops her. Both forms lock
        /// gameplay input.
        /// </summary>
        private void EndGameplay(float runWeight, float speed = -1f)
        {
            // The listener wins every frame: a controller still holding the stick at this moment
            // (GameControllerScreen is disabled, but the link's queue has not been processed yet)
            // would otherwise resume movement or input a frame later.
            if (endedMotor == null)
            {
                // Looked up only once, so the first call decides which motor and router are held.
                endedMotor = Object.FindAnyObjectByType<PlayerMotor2D>();
            }
            if (endedInput == null)
            {
                endedInput = Object.FindAnyObjectByType<PlayerInputRouter>();
            }

            heldRunWeight = runWeight;
            heldSpeed = speed;
            HoldGameplayEnded();
        }

        /// <summary>
        /// LateUpdate runs after the frame's Update calls, so the held values are the last ones
        /// written each frame.
        /// </summary>
        private void LateUpdate()
        {
            if (endedMotor != null || endedInput != null)
            {
                HoldGameplayEnded();
            }
        }

        private void HoldGameplayEnded()
        {
            if (endedMotor != null)
            {
                endedMotor.AutoRunOwner = this;
                endedMotor.AutoRunWeight = heldRunWeight;
                // Momentum is forced every frame so that ceiling zones or triggers cannot slow the
                // run-out.
                if (heldSpeed > 0f && endedMotor.TryGetComponent(out SpeedMomentumController momentum))
                {
                    momentum.SetMomentum(heldSpeed);
                }
            }

            // Checking first avoids calling SetGameplayInputEnabled again every frame once input
            // is already off.
            if (endedInput != null && endedInput.GameplayInputEnabled)
            {
                endedInput.SetGameplayInputEnabled(false);
            }
        }
    }
}
