/*
 * Builds a screen-space overlay and animates its layers with coroutines: a hint card that follows
 * a world point, a chapter card, a subtitle line, a dialogue box, a full-screen fade, the opening
 * boot text and title, flying paper sheets and an end menu. Build must run first, since the other
 * members read the fields and font it sets. Text passes through Bilingual, which shrinks
 * everything after the first line break, and Typed, VisibleLength and TypedLast reveal it one
 * visible character at a time with tags kept balanced. Chapter, Say, Dialogue, FadeTo and Blackout
 * each stop their layer's running coroutine first, so a layer shows only the latest request.
 */
namespace GiftForPlayerOne.OneShot
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Screen-space story overlay: chapter cards, subtitle line, dialogue box,
    /// world-anchored hint, full-screen fade, the opening boot sequence and the
    /// end-of-playthrough menu.
    /// </summary>
    public sealed class StoryUI : MonoBehaviour
    {
        /// <summary>
        /// Built-in legacy font loaded at the top of Build; Label reads it, so every label,
        /// including the ones MenuCard makes, depends on Build having run first.
        /// </summary>
        private Font font;
        private RectTransform root;
        private Image fade;
        private CanvasGroup chapterGroup;
        private Text chapterNumber;
        private Text chapterTitle;
        private Text chapterSub;
        private CanvasGroup lineGroup;
        private Text line;
        private CanvasGroup boxGroup;
        private Text boxText;
        private CanvasGroup titleGroup;
        private Text titleLogo;
        private Text titleSub;
        private Text bootText;
        private RectTransform paperLayer;
        private AudioSource ui;

        /// <summary>
        /// One handle per animated layer so a new request can stop the old one; FadeTo and Blackout
        /// share fadeRoutine, so either cancels the other, while Opening writes the fade image
        /// without any handle.
        /// </summary>
        private Coroutine chapterRoutine;
        private Coroutine lineRoutine;
        private Coroutine boxRoutine;
        private Coroutine fadeRoutine;

        private Text hintText;

        /// <summary>
        /// Set true only at the very end of Opening, after the title and the fade have both reached
        /// zero alpha; nothing here sets it back to false.
        /// </summary>
        public bool OpeningDone { get; private set; }
        /// <summary>
        /// Reads the fade image, which Build makes fully opaque black, so this reports 1 until
        /// Opening or a fade lowers it.
        /// </summary>
        public float FadeAlpha => fade.color.a;

        /// <summary>
        /// Later siblings draw above earlier ones in a uGUI canvas, so creation order here is layer
        /// order: paper sheets at the bottom, then hint, chapter card, subtitle, dialogue box, the
        /// fade that covers all of them, and the opening title above the fade so it stays readable
        /// on black.
        /// </summary>
        public void Build()
        {
            // Must be assigned before the first Label call, since Label copies this field into
            // each Text.
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // MenuCard's canvas uses sorting order 150, so the end menu draws over this overlay at
            // 60.
            canvas.sortingOrder = 60;
            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // With 0.5 the scale follows a blend of the width and height ratios to 1920 by 1080,
            // so sizes and positions below are in reference units.
            scaler.matchWidthOrHeight = 0.5f;
            root = (RectTransform)transform;

            ui = gameObject.AddComponent<AudioSource>();
            ui.playOnAwake = false;
            // Full-screen container that PaperRoutine parents its sheets to; made first so the
            // sheets pass beneath every other layer.
            paperLayer = Rect("Paper Storm", root, Vector2.zero, Vector2.one);

            // --- World-anchored hint card -------------------------------------------
            var hintRoot = Rect("Hint", root, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f));
            // Both anchors sit at the centre, so sizeDelta is the card's full size and
            // anchoredPosition, set each frame in LateUpdate, is an offset from the screen centre.
            hintRoot.sizeDelta = new Vector2(560f, 96f);
            hintGroup = hintRoot.gameObject.AddComponent<CanvasGroup>();
            // Starts hidden; afterwards only LateUpdate changes this alpha, easing it toward 1
            // while an owner is set and toward 0 otherwise.
            hintGroup.alpha = 0f;
            var hintBackdrop = hintRoot.gameObject.AddComponent<Image>();
            hintBackdrop.color = new Color(1f, 1f, 1f, 0.85f);
            hintText = Label("Text", hintRoot, Vector2.zero, Vector2.one, 28,
                TextAnchor.MiddleCenter, new Color(0.25f, 0.2f, 0.18f));
            // Dark text on a near-white card needs no drop shadow, so the one Label always adds is
            // turned off.
            hintText.GetComponent<Shadow>().enabled = false;

            // --- Chapter / door title card ------------------------------------------
            var chapter = Rect("Chapter", root, new Vector2(0.06f, 0.1f), new Vector2(0.7f, 0.36f));
            // The card spans 6 to 70 percent of the width and 10 to 36 percent of the height;
            // number and title fill its upper part, the subtitle the band below.
            chapterGroup = chapter.gameObject.AddComponent<CanvasGroup>();
            chapterGroup.alpha = 0f;
            chapterNumber = Label("Number", chapter, new Vector2(0f, 0.55f), new Vector2(0.2f, 1f),
                88, TextAnchor.LowerLeft, new Color(1f, 0.82f, 0.25f));
            chapterTitle = Label("Title", chapter, new Vector2(0.14f, 0.55f), new Vector2(1f, 1f),
                64, TextAnchor.LowerLeft, Color.white);
            chapterSub = Label("Sub", chapter, new Vector2(0.14f, 0.2f), new Vector2(1f, 0.55f),
                30, TextAnchor.UpperLeft, new Color(1f, 1f, 1f, 0.8f));
            foreach (var t in new[] { chapterNumber, chapterTitle, chapterSub })
            {
                // Each chapter label gets this Outline on top of the Shadow Label already added,
                // so it carries both effects.
                var shadow = t.gameObject.AddComponent<Outline>();
                shadow.effectColor = new Color(0.08f, 0.07f, 0.12f, 0.75f);
                shadow.effectDistance = new Vector2(2f, -2f);
            }

            // --- Subtitle line (cutscene voice) -------------------------------------
            var lineRoot = Rect("Line", root, new Vector2(0.1f, 0.06f), new Vector2(0.9f, 0.2f));
            // The subtitle band covers 10 to 90 percent of the width near the bottom; SayRoutine
            // overwrites its font size on every call.
            lineGroup = lineRoot.gameObject.AddComponent<CanvasGroup>();
            lineGroup.alpha = 0f;
            line = Label("Text", lineRoot, Vector2.zero, Vector2.one, 40,
                TextAnchor.MiddleCenter, Color.white);
            var lineShadow = line.gameObject.AddComponent<Outline>();
            lineShadow.effectColor = new Color(0.08f, 0.07f, 0.12f, 0.6f);
            lineShadow.effectDistance = new Vector2(2f, -2f);

            // --- Dialogue box: a paper sheet with an ink border ---------------------
            var box = Rect("Dialogue", root, new Vector2(0.22f, 0.07f), new Vector2(0.78f, 0.22f));
            // This box overlaps the subtitle band's screen area and is created after it, so a Say
            // and a Dialogue shown together draw with the box on top.
            boxGroup = box.gameObject.AddComponent<CanvasGroup>();
            boxGroup.alpha = 0f;
            var boxImage = box.gameObject.AddComponent<Image>();
            boxImage.color = new Color(0.98f, 0.97f, 0.93f, 0.94f);
            var boxBorder = Rect("Border", box, Vector2.zero, Vector2.one);
            var borderImage = boxBorder.gameObject.AddComponent<Image>();
            // The transparent image only gives the Outline a rectangle to trace, which draws the
            // ink border at its own alpha, not the image's.
            borderImage.color = new Color(0f, 0f, 0f, 0f);
            var border = boxBorder.gameObject.AddComponent<Outline>();
            border.useGraphicAlpha = false;
            border.effectColor = new Color(0.25f, 0.2f, 0.15f, 1f);
            border.effectDistance = new Vector2(4f, -4f);
            // The text is inset 5 percent from the sides and 10 percent from top and bottom, and
            // its Shadow is disabled below for the same reason as the hint's.
            boxText = Label("Text", box, new Vector2(0.05f, 0.1f), new Vector2(0.95f, 0.9f), 42,
                TextAnchor.MiddleLeft, new Color(0.2f, 0.16f, 0.12f));
            boxText.GetComponent<Shadow>().enabled = false;

            // --- Full-screen fade ----------------------------------------------------
            var fadeRoot = Rect("Fade", root, Vector2.zero, Vector2.one);
            fade = fadeRoot.gameObject.AddComponent<Image>();
            // Opaque black from the start, so the screen stays black until Opening, FadeTo or
            // Blackout lowers the alpha.
            fade.color = new Color(0f, 0f, 0f, 1f);
            // The full-screen image ignores raycasts so it never blocks pointer input to anything
            // beneath it.
            fade.raycastTarget = false;

            // --- Opening title, held above the fade ----------------------------------
            var titleRoot = Rect("Title", root, Vector2.zero, Vector2.one);
            // Placed after the fade, so the boot text and logo remain visible while the fade is
            // still opaque; Opening fades both together.
            titleGroup = titleRoot.gameObject.AddComponent<CanvasGroup>();
            titleGroup.alpha = 0f;
            bootText = Label("Boot", titleRoot, new Vector2(0.08f, 0.55f), new Vector2(0.92f, 0.9f), 30,
                TextAnchor.UpperLeft, new Color(0.7f, 1f, 0.75f));
            bootText.GetComponent<Shadow>().enabled = false;
            titleLogo = Label("Logo", titleRoot, new Vector2(0f, 0.38f), new Vector2(1f, 0.62f), 130,
                TextAnchor.MiddleCenter, Color.white);
            titleLogo.fontStyle = FontStyle.Bold;
            titleSub = Label("Sub", titleRoot, new Vector2(0f, 0.3f), new Vector2(1f, 0.4f), 36,
                TextAnchor.MiddleCenter, new Color(1f, 1f, 1f, 0.75f));
        }

        private static RectTransform Rect(string n, Transform parent, Vector2 min, Vector2 max)
        {
            // The new object is stretched between the given anchors with zero offsets; when min
            // equals max the rect collapses to a point and needs a sizeDelta, as the hint card and
            // paper sheets set.
            var r = new GameObject(n, typeof(RectTransform)).transform as RectTransform;
            // Passing false keeps the local layout instead of preserving the world position, which
            // is what UI children under a canvas need.
            r.SetParent(parent, false);
            r.anchorMin = min;
            r.anchorMax = max;
            r.offsetMin = r.offsetMax = Vector2.zero;
            return r;
        }

        // Every label ships a shadow so white type survives bright backgrounds.
        private Text Label(string n, Transform parent, Vector2 min, Vector2 max, int size,
            TextAnchor anchor, Color color)
        {
            var t = Rect(n, parent, min, max).gameObject.AddComponent<Text>();
            t.font = font;
            t.fontSize = size;
            t.alignment = anchor;
            t.color = color;
            // Text wraps at the rect's width but spills past its top or bottom instead of being
            // cut off.
            t.horizontalOverflow = HorizontalWrapMode.Wrap;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            // No label catches pointer input, and rich text is on because Bilingual, Typed and the
            // title markup rely on size and colour tags.
            t.raycastTarget = false;
            t.supportRichText = true;
            var shadow = t.gameObject.AddComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.55f);
            shadow.effectDistance = new Vector2(3f, -3f);
            return t;
        }

        // --- Rich-text helpers -------------------------------------------------------

        /// <summary>
        /// Chinese over the same words in English: the first line stays as it is,
        /// everything after the first line break rides beneath in a smaller size.
        /// </summary>
        public static string Bilingual(string text, int fontSize, float englishScale = 0.62f)
        {
            // Null or empty input comes back unchanged, as does text with no line break.
            if (string.IsNullOrEmpty(text)) return text;
            int cut = text.IndexOf('\n');
            if (cut < 0) return text;
            string english = text.Substring(cut + 1);
            // When the first line break is the last character, only the text before it is
            // returned.
            if (english.Length == 0) return text.Substring(0, cut);
            // With fontSize 40 and scale 0.62 the lower part gets size 25 (24.8 rounded); with
            // fontSize 14 it would be 9, raised to the floor of 12. Later line breaks stay inside
            // the size tag, so every line after the first is shrunk.
            return text.Substring(0, cut) + "\n" +
                   "<size=" + Mathf.Max(12, Mathf.RoundToInt(fontSize * englishScale)) + ">" + english + "</size>";
        }

        /// <summary>Rich text revealed character by character, tags closed in order.</summary>
        public static string Typed(string rich, int visible)
        {
            // Copies characters until visible ones are emitted, not counting tags or line breaks;
            // each tag is copied whole, pushing its name (text before '=' or '>') or popping on a
            // closer, and tags still open are closed in reverse at the end. Example:
            // Typed("<b>Hi</b>", 1) gives "<b>H</b>". A '<' with no later '>' counts as an
            // ordinary character.
            var sb = new System.Text.StringBuilder();
            var open = new Stack<string>();
            int shown = 0;
            // The loop stops right after the last counted character, so a closing tag that follows
            // it is not copied here but rebuilt from the stack.
            for (int i = 0; i < rich.Length && shown < visible; i++)
            {
                if (rich[i] == '<')
                {
                    int close = rich.IndexOf('>', i);
                    if (close > i)
                    {
                        string tag = rich.Substring(i, close - i + 1);
                        // A closing tag pops whatever was pushed last without checking its name,
                        // and a closer with nothing open is copied but changes nothing.
                        if (tag.StartsWith("</")) { if (open.Count > 0) open.Pop(); }
                        else open.Push(tag.Substring(1, tag.IndexOfAny(new[] { '=', '>' }) - 1));
                        sb.Append(tag);
                        i = close;
                        continue;
                    }
                }
                sb.Append(rich[i]);
                // Line breaks are copied but not counted, matching VisibleLength and TypedLast, so
                // the reveal loops' counts line up with this one.
                if (rich[i] != '\n') shown++;
            }
            while (open.Count > 0) sb.Append("</" + open.Pop() + ">");
            return sb.ToString();
        }

        // The character a frame just revealed, tags and line breaks skipped, so the
        // typing pace and blip can follow which half of a bilingual line is showing.
        private static char TypedLast(string rich, int visible)
        {
            // Uses the same counting as Typed, returning the character whose count equals visible,
            // or '\0' when visible is zero, negative or past the end; callers then treat '\0' as
            // ASCII because it is below 128.
            int shown = 0;
            for (int i = 0; i < rich.Length; i++)
            {
                if (rich[i] == '<')
                {
                    int close = rich.IndexOf('>', i);
                    if (close > i) { i = close; continue; }
                }
                if (rich[i] == '\n') continue;
                if (++shown == visible) return rich[i];
            }
            return '\0';
        }

        /// <summary>Rendered (typed) character count of a rich-text string.</summary>
        public static int VisibleLength(string rich)
        {
            // The count matches Typed's, so Typed(rich, VisibleLength(rich)) shows every
            // character; "A", a line break, then "<size=25>Bc</size>" gives 3.
            int n = 0;
            for (int i = 0; i < rich.Length; i++)
            {
                if (rich[i] == '<')
                {
                    int close = rich.IndexOf('>', i);
                    if (close > i) { i = close; continue; }
                }
                if (rich[i] != '\n') n++;
            }
            return n;
        }

        private void Blip(string clip = "blip", float volume = 0.5f, float pitch = 1f)
        {
            // Clips are looked up by name under Sfx/, and a missing clip means silence rather than
            // an error.
            var c = OneShotAssets.Clip("Sfx/" + clip);
            if (c == null) return;
            // Pitch is set on the one shared source just before each one-shot, while volume is
            // passed per call.
            ui.pitch = pitch;
            ui.PlayOneShot(c, volume);
        }

        /// <summary>
        /// World-anchored hint: sits at its world point until a different owner
        /// announces or its own owner clears it.
        /// </summary>
        public void Hint(Object owner, Vector3 world, string text)
        {
            // Any call takes over the hint, replacing another owner's text at once; LateUpdate
            // projects the stored world point each frame.
            hintOwner = owner;
            hintWorld = world;
            hintRaw = text;
            // The bilingual markup is built once here at the card's 28-point size, while hintRaw
            // keeps the plain text for CurrentHint.
            hintText.text = Bilingual(text, hintText.fontSize, 0.62f);
        }
        private string hintRaw;
        /// <summary>
        /// Null whenever no owner is set; because the owner is a UnityEngine.Object, a destroyed
        /// owner also compares equal to null and hides the hint.
        /// </summary>
        public string CurrentHint => hintOwner != null && hintText != null ? hintRaw : null;

        /// <summary>Clears the hint — but only one this owner announced.</summary>
        public void ClearHint(Object owner)
        {
            // A call from any other owner is ignored, so a late clear cannot hide someone else's
            // newer hint; the text stays on the card while it fades out.
            if (hintOwner == owner) hintOwner = null;
        }

        private CanvasGroup hintGroup;
        private Object hintOwner;
        private Vector3 hintWorld;

        private void LateUpdate()
        {
            // Nothing runs until Build has created the hint card.
            if (hintGroup == null) return;
            bool visible = hintOwner != null;
            // The alpha moves 4 units per second, so a full fade in or out takes 0.25 seconds of
            // scaled time.
            hintGroup.alpha = Mathf.MoveTowards(hintGroup.alpha, visible ? 1f : 0f, Time.deltaTime * 4f);
            // While visible, keep the card on the hint's world point; once the owner
            // is gone it stays where it was and fades out.
            var cam = Camera.main;
            if (visible && cam != null)
            {
                // With a null camera argument the screen point is converted as for an overlay
                // canvas into root's local space, which, given the card's centre anchors, is its
                // anchoredPosition.
                var screen = cam.WorldToScreenPoint(hintWorld);
                var card = (RectTransform)hintGroup.transform;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(root, screen, null, out var local);
                card.anchoredPosition = local;
            }
        }

        // --- End-of-playthrough menu ------------------------------------------------

        public IEnumerator MenuCard()
        {
            // The menu is its own root object with a canvas at sorting order 150, not a child of
            // this overlay; its labels still depend on the font from Build.
            var host = new GameObject("OneShot Menu", typeof(RectTransform));
            var canvas = host.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 150;
            var scaler = host.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            var menu = Rect("Menu", host.transform, Vector2.zero, Vector2.one);
            var group = menu.gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            var backdrop = menu.gameObject.AddComponent<Image>();
            backdrop.color = new Color(0.06f, 0.06f, 0.09f, 1f);
            var logo = Label("Logo", menu, new Vector2(0f, 0.6f), new Vector2(1f, 0.82f), 110,
                TextAnchor.MiddleCenter, Color.white);
            logo.text = "<color=#F9B91E>角色</color><color=#E6E6E6>持续登录中</color><color=#F9B91E>…!</color>";
            logo.fontStyle = FontStyle.Bold;
            Label("LogoSub", menu, new Vector2(0f, 0.54f), new Vector2(1f, 0.62f), 34,
                TextAnchor.MiddleCenter, new Color(1f, 1f, 1f, 0.7f)).text = "A  Gift  for  Player  One";
            Label("Options", menu, new Vector2(0f, 0.29f), new Vector2(1f, 0.53f), 38,
                TextAnchor.MiddleCenter, new Color(1f, 1f, 1f, 0.8f)).text =
                Bilingual("继续\nContinue", 38, 0.62f) + "\n\n" + Bilingual("设置\nSettings", 38, 0.62f);
            var endless = Label("Endless", menu, new Vector2(0f, 0.18f), new Vector2(1f, 0.28f), 40,
                TextAnchor.MiddleCenter, new Color(1f, 0.83f, 0.3f));
            endless.text = Bilingual("无尽模式 — 已解锁\nENDLESS MODE — UNLOCKED", 40, 0.7f);
            Label("Foot", menu, new Vector2(0f, 0.03f), new Vector2(1f, 0.1f), 24,
                TextAnchor.MiddleCenter, new Color(1f, 1f, 1f, 0.35f)).text =
                Bilingual("一周目结束。教程结束。真正的游戏开始。        [Enter] 再来一次\nFirst playthrough complete. The tutorial is over. The real game begins.        [Enter] Play again", 24, 0.8f);

            // Fades in over 2.5 seconds of unscaled time, so it progresses even while
            // Time.timeScale is 0.
            for (float t = 0f; t < 2.5f; t += Time.unscaledDeltaTime)
            {
                group.alpha = t / 2.5f;
                yield return null;
            }
            group.alpha = 1f;
            Blip("connect", 0.5f, 1f);
            // This loop has no exit; the coroutine runs until it is stopped from outside, and its
            // only action is the Enter reload.
            while (true)
            {
                // The unlock label's alpha pulses between 0.55 and 1 with abs(sin(2t)), one pulse
                // about every 1.57 seconds.
                endless.color = new Color(1f, 0.83f, 0.3f,
                    0.55f + 0.45f * Mathf.Abs(Mathf.Sin(Time.unscaledTime * 2f)));
                var kb = UnityEngine.InputSystem.Keyboard.current;
                // Keyboard.current is null when no keyboard exists, which leaves Enter unread.
                if (kb != null && kb.enterKey.wasPressedThisFrame)
                {
                    var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                    // A scene with a build index of 0 or more is reloaded by its own name;
                    // otherwise the fixed scene name is loaded.
                    UnityEngine.SceneManagement.SceneManager.LoadScene(
                        scene.buildIndex >= 0 ? scene.name : "FlowSpine_OneShot");
                }
                yield return null;
            }
        }

        // --- Opening boot sequence and title ----------------------------------------

        public IEnumerator Opening(System.Func<bool> skip)
        {
            // Shows the boot text and title over the black fade, then fades both away; skip is
            // polled several times, sometimes twice in one frame, so it should be cheap and free
            // of side effects.
            titleGroup.alpha = 1f;
            titleLogo.text = string.Empty;
            titleSub.text = string.Empty;
            string[] boot =
            {
                "> 正在接入新的角色 ……",
                "<size=21>  Connecting a new character ...</size>",
                "> PLAYER ONE  ·  存档 0 / 0",
                "<size=21>  PLAYER ONE  ·  Save 0 / 0</size>",
                "> 一周目：没有分数，没有评级，没有 Game Over",
                "<size=21>  First playthrough: no score, no rating, no Game Over</size>",
                "> 世界大门永远向你敞开，我的主角。",
                "<size=21>  The world's door is always open to you, my protagonist.</size>",
            };
            string shown = string.Empty;
            foreach (var l in boot)
            {
                // Lines are told apart only by a leading size tag; those get a quieter blip,
                // faster typing and a longer pause after them.
                bool english = l.StartsWith("<size");
                int count = VisibleLength(l);
                for (int i = 0; i < count; i++)
                {
                    // Each step rebuilds the text from the finished lines plus the partial line,
                    // its tags closed by Typed, and an underscore as a cursor.
                    bootText.text = shown + Typed(l, i + 1) + "_";
                    // A blip on every other character, at a random pitch between 0.9 and 1.2.
                    if (i % 2 == 0) Blip("blip", english ? 0.1f : 0.18f, Random.Range(0.9f, 1.2f));
                    // Skip ends only the typing of this line; the line is still committed whole
                    // below before the outer check stops all further lines.
                    if (skip()) break;
                    yield return new WaitForSecondsRealtime(english ? 0.014f : 0.035f);
                }
                // The raw line, tags included, joins the finished text, so completed lower lines
                // keep their small size.
                shown += l + "\n";
                bootText.text = shown;
                if (skip()) break;
                yield return new WaitForSecondsRealtime(english ? 0.3f : 0.12f);
            }
            // A half-second pause, dropped when skip is true at this point.
            yield return new WaitForSecondsRealtime(skip() ? 0f : 0.5f);
            bootText.text = string.Empty;

            Blip("connect", 0.6f, 1f);
            titleLogo.text = "<color=#F9B91E>角色</color><color=#E6E6E6>持续登录中</color><color=#F9B91E>…!</color>";
            titleSub.text = "A  Gift  for  Player  One";
            float time = 0f;
            // The logo scales by up to 4 percent either way (sin of 2t, a period of about 3.14
            // seconds) for at most 3.2 seconds; skip ends this hold early.
            while (time < 3.2f && !skip())
            {
                titleLogo.transform.localScale = Vector3.one * (1f + 0.04f * Mathf.Sin(time * 2f));
                yield return null;
                time += Time.unscaledDeltaTime;
            }
            time = 0f;
            // The closing 2.6-second fade of the title and the black fade image cannot be skipped;
            // both drop linearly from 1 to 0 and are then set exactly to 0.
            while (time < 2.6f)
            {
                float k = time / 2.6f;
                titleGroup.alpha = 1f - k;
                fade.color = new Color(0f, 0f, 0f, 1f - k);
                yield return null;
                time += Time.unscaledDeltaTime;
            }
            titleGroup.alpha = 0f;
            fade.color = new Color(0f, 0f, 0f, 0f);
            OpeningDone = true;
        }

        // --- Chapter card ------------------------------------------------------------

        public void Chapter(string number, string title, string subtitle, float hold = 4.5f)
        {
            // A second call stops the first routine but keeps the card's current alpha, so the new
            // one fades in from wherever the old one left off.
            if (chapterRoutine != null) StopCoroutine(chapterRoutine);
            chapterRoutine = StartCoroutine(ChapterRoutine(number, title, subtitle, hold));
        }

        private IEnumerator ChapterRoutine(string number, string title, string subtitle, float hold)
        {
            // The number appears at once, while title and subtitle are cleared and wait until the
            // 0.6-second fade-in is done.
            chapterNumber.text = number;
            chapterTitle.text = string.Empty;
            chapterSub.text = string.Empty;
            yield return Alpha(chapterGroup, 1f, 0.6f);
            string rich = Bilingual(title, chapterTitle.fontSize, 0.5f);
            int count = VisibleLength(rich);
            for (int i = 0; i < count; i++)
            {
                chapterTitle.text = Typed(rich, i + 1);
                // Non-ASCII characters type at 0.08 seconds with a blip each, ASCII ones at 0.03
                // seconds with a blip on every third index, so the English half runs faster and
                // quieter.
                bool ascii = TypedLast(rich, i + 1) < 128;
                if (!ascii || i % 3 == 0) Blip("blip", 0.12f, 0.8f);
                yield return new WaitForSeconds(ascii ? 0.03f : 0.08f);
            }
            // The subtitle appears all at once after the title finishes; the card then holds for
            // hold seconds and fades out over 1.2 seconds, all in scaled time.
            chapterSub.text = Bilingual(subtitle, chapterSub.fontSize, 0.72f);
            yield return new WaitForSeconds(hold);
            yield return Alpha(chapterGroup, 0f, 1.2f);
        }

        // --- Subtitle line -----------------------------------------------------------

        public void Say(string text, float hold = 3.5f, float size = 40f, Color? color = null)
        {
            // Each call replaces the running line, restarting the fade-in from the current alpha.
            if (lineRoutine != null) StopCoroutine(lineRoutine);
            lineRoutine = StartCoroutine(SayRoutine(text, hold, size, color ?? Color.white));
        }

        private IEnumerator SayRoutine(string text, float hold, float size, Color color)
        {
            // The size is rounded before Bilingual uses it, so size 40 gives a 24-point lower line
            // at scale 0.6.
            line.fontSize = Mathf.RoundToInt(size);
            line.text = Bilingual(text, line.fontSize, 0.6f);
            line.color = color;
            // No typing here: the whole line fades in over 0.8 seconds, holds, and fades out over
            // 1.4 seconds.
            yield return Alpha(lineGroup, 1f, 0.8f);
            yield return new WaitForSeconds(hold);
            yield return Alpha(lineGroup, 0f, 1.4f);
        }

        // --- Dialogue box ------------------------------------------------------------

        public void Dialogue(string text, float hold = 3.5f)
        {
            // Only one dialogue runs at a time; a newer call cuts the previous one off mid-typing,
            // and its text is cleared before the box fades in again.
            if (boxRoutine != null) StopCoroutine(boxRoutine);
            boxRoutine = StartCoroutine(DialogueRoutine(text, hold));
        }

        private IEnumerator DialogueRoutine(string text, float hold)
        {
            boxText.text = string.Empty;
            yield return Alpha(boxGroup, 1f, 0.3f);
            string rich = Bilingual(text, boxText.fontSize, 0.62f);
            int count = VisibleLength(rich);
            for (int i = 0; i < count; i++)
            {
                boxText.text = Typed(rich, i + 1);
                bool ascii = TypedLast(rich, i + 1) < 128;
                // The blip follows the loop index, so ASCII text blips on every fourth index and
                // other text on every second; pacing is 0.022 versus 0.07 seconds per character.
                if (i % (ascii ? 4 : 2) == 0) Blip("blip", 0.14f, 1.35f);
                yield return new WaitForSeconds(ascii ? 0.022f : 0.07f);
            }
            yield return new WaitForSeconds(hold);
            yield return Alpha(boxGroup, 0f, 0.6f);
        }

        // --- Fades -------------------------------------------------------------------

        public void FadeTo(Color color, float alpha, float seconds)
        {
            if (fadeRoutine != null) StopCoroutine(fadeRoutine);
            fadeRoutine = StartCoroutine(FadeRoutine(color, alpha, seconds));
        }

        /// <summary>
        /// Public so callers can yield on it directly, but then fadeRoutine does not hold it and
        /// FadeTo or Blackout will not stop it.
        /// </summary>
        public IEnumerator FadeRoutine(Color color, float alpha, float seconds)
        {
            // The hue switches at once while the alpha starts from its current value; from opaque
            // black, FadeTo(white, 0, 1) first shows opaque white, then fades it out.
            var current = fade.color;
            var start = new Color(color.r, color.g, color.b, current.a);
            var target = new Color(color.r, color.g, color.b, alpha);
            // A zero or negative duration skips the loop and sets the target directly, and the Max
            // guard keeps the division finite; time is scaled.
            for (float t = 0f; t < seconds; t += Time.deltaTime)
            {
                fade.color = Color.Lerp(start, target, t / Mathf.Max(0.01f, seconds));
                yield return null;
            }
            fade.color = target;
        }

        public void Blackout(float fadeIn, float hold, float fadeOut, Color? color = null)
        {
            if (fadeRoutine != null) StopCoroutine(fadeRoutine);
            fadeRoutine = StartCoroutine(BlackoutRoutine(color ?? Color.black, fadeIn, hold, fadeOut));
        }

        private IEnumerator BlackoutRoutine(Color c, float fadeIn, float hold, float fadeOut)
        {
            // Fades to alpha 1 in the chosen colour, holds for hold scaled seconds, then fades the
            // same colour back to 0.
            yield return FadeRoutine(c, 1f, fadeIn);
            yield return new WaitForSeconds(hold);
            yield return FadeRoutine(c, 0f, fadeOut);
        }

        private static IEnumerator Alpha(CanvasGroup g, float to, float seconds)
        {
            // Starting from the current alpha lets an interrupted fade resume smoothly; zero
            // seconds sets the alpha at once, and in scaled time it does not advance while
            // Time.timeScale is 0.
            float from = g.alpha;
            for (float t = 0f; t < seconds; t += Time.deltaTime)
            {
                g.alpha = Mathf.Lerp(from, to, t / seconds);
                yield return null;
            }
            g.alpha = to;
        }

        // --- Paper storm -------------------------------------------------------------

        public void PaperStorm(float seconds, int count = 90)
        {
            // Storms are not tracked, so overlapping calls each run and each destroys only its own
            // sheets when done.
            StartCoroutine(PaperRoutine(seconds, count));
        }

        private IEnumerator PaperRoutine(float seconds, int count)
        {
            var sprite = OneShotAssets.Single("fx_paper", 1f);
            var sheets = new List<(RectTransform sheet, Vector2 velocity, float spin)>();
            Vector2 area = root.rect.size;
            for (int i = 0; i < count; i++)
            {
                var sheet = Rect("Paper", paperLayer, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f));
                var image = sheet.gameObject.AddComponent<Image>();
                image.sprite = sprite;
                image.raycastTarget = false;
                float width = Random.Range(90f, 260f);
                sheet.sizeDelta = new Vector2(width, width * 1.2f);
                // Sheets start left of view: with a width of 1920, x falls between -1536 and -960
                // from the centre, where the screen's left edge is -960, while y covers 60 percent
                // of the height either side.
                sheet.anchoredPosition = new Vector2(
                    Random.Range(-area.x * 0.8f, -area.x * 0.5f),
                    Random.Range(-area.y * 0.6f, area.y * 0.6f));
                sheet.localRotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
                // Each sheet flies right at 900 to 2200 units per second with a small vertical
                // drift and spins up to 300 degrees per second either way.
                var velocity = new Vector2(Random.Range(900f, 2200f), Random.Range(-250f, 250f));
                float spin = Random.Range(-300f, 300f);
                sheets.Add((sheet, velocity, spin));
            }
            Blip("paper", 0.9f, 1f);
            for (float t = 0f; t < seconds; t += Time.deltaTime)
            {
                // The first half of the duration runs at 0.55 speed and the second at 1.2; over 2
                // seconds a sheet at 1000 units per second travels about 550 plus 1200, so 1750
                // units.
                float speed = t < seconds * 0.5f ? 0.55f : 1.2f;
                foreach (var s in sheets)
                {
                    s.sheet.anchoredPosition += s.velocity * Time.deltaTime * speed;
                    s.sheet.localRotation *= Quaternion.Euler(0f, 0f, s.spin * Time.deltaTime);
                }
                yield return null;
            }
            // Every sheet is destroyed when the time is up, wherever it is.
            foreach (var s in sheets) Destroy(s.sheet.gameObject);
        }
    }
}
