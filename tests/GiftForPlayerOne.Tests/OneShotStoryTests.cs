using System;
using GiftForPlayerOne.OneShot;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace GiftForPlayerOne.Tests
{
    public sealed class OneShotStoryTests : SceneTest
    {
        // ---- reading the overlay and the scene ----

        private static string Shows(StoryUI story, string path) => story.transform.Find(path).GetComponent<Text>().text;
        private static float Alpha(StoryUI story, string path) => story.transform.Find(path).GetComponent<CanvasGroup>().alpha;
        private static Color FadeColor(StoryUI story) => story.transform.Find("Fade").GetComponent<Image>().color;

        // The beat has not fired just short of x, and has once she is there.
        private static void FiresAt(float x, Func<bool> fired, string what, float y = 0.8f)
        {
            Put(x - 0.4f, y);
            Assert.False(fired(), what + " before x " + x);
            Put(x + 0.1f, y);
            Assert.True(fired(), what + " at x " + x);
        }

        private static StoryUI Overlay()
        {
            var story = new GameObject("Story", typeof(RectTransform)).AddComponent<StoryUI>();
            story.Build();
            return story;
        }

        // ---- O01 ----

        [Fact]
        public void O01_PresentationStart()
        {
            var figure = new GameObject("Figure");
            figure.transform.position = new Vector3(30f, 1f, 2f);
            figure.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Capsule" };
            figure.AddComponent<MeshRenderer>();
            OneShotDirector d = OneShotScene();
            PlayerMotor2D her = Her();
            var input = her.GetComponent<PlayerInputRouter>();

            // The figure is dressed as an NPC, her light waits for the dark, the screen starts black.
            Assert.Equal(1, d.DressedNpcs);
            Assert.False(figure.GetComponent<MeshRenderer>().enabled);
            Assert.False(d.transform.Find("Her Light (follows, real point light)").gameObject.activeSelf);
            Assert.Equal(1f, d.Story.FadeAlpha);

            // The opening types its boot lines over black while she lies with input off.
            Seconds(0.5f);
            Assert.StartsWith("> 正在接入新的角色", Shows(d.Story, "Title/Boot"));
            Assert.False(input.GameplayInputEnabled);
            Assert.Equal("down", d.Rabbit.ForcedPose);
            Assert.Equal(0f, her.AutoRunWeight);

            // A key cuts to the title; it fades away with the black, then chapter 01 comes.
            for (int i = 0; i < 6 && Shows(d.Story, "Title/Logo") == ""; i++) { Press(Key.Enter); Release(Key.Enter); }
            Assert.Equal("", Shows(d.Story, "Title/Boot"));
            Assert.Contains("持续登录中", Shows(d.Story, "Title/Logo"));
            Until(() => d.Story.OpeningDone, 10f);
            Assert.Equal(0f, d.Story.FadeAlpha);
            Assert.True(input.GameplayInputEnabled);
            Seconds(1.1f);
            Assert.NotEqual("01", Shows(d.Story, "Chapter/Number"));
            Seconds(0.2f);
            Assert.Equal("01", Shows(d.Story, "Chapter/Number"));
            Seconds(2f);
            Assert.Equal("幼儿园\n<size=32>Kindergarten</size>", Shows(d.Story, "Chapter/Title"));

            // She stays down until the first input.
            Seconds(1f);
            Assert.Equal("down", d.Rabbit.ForcedPose);
            Press(Key.D);
            Engine.Frame();
            Assert.Null(d.Rabbit.ForcedPose);
        }

        // ---- O02 ----

        [Fact]
        public void O02_StoryBeats()
        {
            OneShotDirector d = OneShotScene();
            SkipOpening(d);
            StoryUI story = d.Story;
            PlayerMotor2D her = Her();
            var input = her.GetComponent<PlayerInputRouter>();
            var rig = Object.FindAnyObjectByType<PerspectiveCameraRig2D>();

            // The exit light flashes, she looks around, then a line is said.
            FiresAt(57.5f, () => d.Mood.ExposureOverride > 1f, "flash");
            FiresAt(59.5f, () => d.Rabbit.ForcedPose == "lookaround", "held pose");
            FiresAt(62f, () => Shows(story, "Line/Text") == "要停留一会吗？\n<size=20>Would you like to stay a while?</size>", "line");

            // The door scene: she stops and looks back, the camera swings back, the line is
            // typed in the box, then all returns.
            FiresAt(93.9f, () => !input.GameplayInputEnabled, "door scene");
            Assert.Equal(0f, her.AutoRunWeight);
            Seconds(2f);
            Assert.Equal("lookback", d.Rabbit.ForcedPose);
            Assert.Equal(-6f, rig.HorizontalOffsetExtra, 1);
            Seconds(3f);
            Assert.Equal("如果向前走的话，就再也回不来了哦。\n<size=26>If you walk on, you can never come back.</size>", Shows(story, "Dialogue/Text"));
            Assert.Equal(1f, Alpha(story, "Dialogue"));
            Seconds(2.5f);
            Assert.True(input.GameplayInputEnabled);
            Assert.Equal(0f, rig.HorizontalOffsetExtra);
            Assert.Null(d.Rabbit.ForcedPose);

            // The kindergarten run starts in a blackout.
            Put(99.6f);
            Engine.Frame();
            Assert.Equal(0f, story.FadeAlpha);
            Put(100.1f);
            Seconds(0.6f);
            Assert.Equal(1f, story.FadeAlpha);
            Seconds(2f);
            Assert.Equal(0f, story.FadeAlpha);

            // On through the school years: cards, held poses, lines, sticker, paper storm, bells.
            Func<string, Func<bool>> card = n => () => Shows(story, "Chapter/Number") == n;
            FiresAt(113f, card("02"), "card");
            FiresAt(301.5f, () => d.Rabbit.ForcedPose == "breathe" && !input.GameplayInputEnabled, "held breath");
            FiresAt(303f, card("03"), "card");
            FiresAt(438f, () => Shows(story, "Line/Text") == "……", "silence line");
            FiresAt(445f, () => her.transform.Find("Sticker (on her)") != null, "sticker");
            FiresAt(513f, () => story.transform.Find("Paper Storm").childCount == 150, "paper storm");
            FiresAt(521f, () => Played("bell") == 1, "bell");
            FiresAt(526f, card("04"), "card");
            // (800 - 520 - 110) / 5 = 34 apart.
            foreach (float bell in new[] { 555f, 589f, 623f, 657f }) FiresAt(bell, () => Played("bell") == 1 + (int)(bell - 521f) / 34, "bell");
            FiresAt(801f, () => d.Mood.ExposureOverride > 1.3f, "flash");
            FiresAt(834f, card("05"), "card");
            FiresAt(1052f, card("06"), "card");
            // The fall's card waits for her to drop below y -1.5, in a white flash.
            Put(1181f);
            Assert.True(card("06")());
            Put(1181f, -3f);
            Assert.True(card("07")());
            Assert.Equal(1f, FadeColor(story).g);
            foreach (var (x, n) in new[] { (1302f, "08"), (1328.5f, "09"), (1413f, "10"), (1619f, "11"), (1858f, "12") })
                FiresAt(x, card(n), "card");
            Seconds(2f);
            Assert.Equal("毕业\n<size=32>Graduation</size>", Shows(story, "Chapter/Title"));
        }

        // ---- O03 ----

        [Fact]
        public void O03_StoryOverlay()
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 0f, -10f);
            cam.AddComponent<Camera>().orthographic = true;
            StoryUI story = Overlay();
            Assert.Equal(1f, story.FadeAlpha);

            // Opening: boot lines typed behind a cursor; a skip goes to the title, then the
            // black and the title fade together over 2.6 s.
            bool skip = false;
            story.StartCoroutine(story.Opening(() => skip));
            Seconds(0.2f);
            string boot = Shows(story, "Title/Boot");
            Assert.StartsWith("> 正", boot);
            Assert.EndsWith("_", boot);
            Assert.True(boot.Length < "> 正在接入新的角色 ……_".Length);
            skip = true;
            Seconds(0.2f);
            Assert.Equal("A  Gift  for  Player  One", Shows(story, "Title/Sub"));
            Seconds(1.1f);
            Assert.InRange(story.FadeAlpha, 0.4f, 0.6f);
            Assert.Equal(story.FadeAlpha, Alpha(story, "Title"), 2);
            Assert.False(story.OpeningDone);
            Seconds(1.5f);
            Assert.True(story.OpeningDone);
            Assert.Equal(0f, Alpha(story, "Title"));

            // Chapter: the number at once, the card fades in, the title types with its tags
            // closed, the subtitle follows, the card holds and fades out.
            story.Chapter("03", "初中\nMiddle School", "人与世界\nPeople", 1f);
            Assert.Equal("03", Shows(story, "Chapter/Number"));
            Seconds(0.3f);
            Assert.InRange(Alpha(story, "Chapter"), 0.4f, 0.6f);
            Seconds(0.6f);
            string typing = Shows(story, "Chapter/Title");
            Assert.StartsWith("初中\n<size=32>M", typing);
            Assert.EndsWith("</size>", typing);
            Assert.NotEqual("初中\n<size=32>Middle School</size>", typing);
            Assert.Equal("", Shows(story, "Chapter/Sub"));
            Seconds(0.5f);
            Assert.Equal("初中\n<size=32>Middle School</size>", Shows(story, "Chapter/Title"));
            Assert.Equal("人与世界\n<size=22>People</size>", Shows(story, "Chapter/Sub"));
            Assert.Equal(1f, Alpha(story, "Chapter"));
            Seconds(2.4f);
            Assert.Equal(0f, Alpha(story, "Chapter"));

            // Say: sized and coloured, fades in over 0.8 s, holds, fades out over 1.4 s.
            story.Say("要停留\nStay", 0.5f, 34f, Color.red);
            Text line = story.transform.Find("Line/Text").GetComponent<Text>();
            Assert.Equal("要停留\n<size=20>Stay</size>", line.text);
            Assert.Equal(34, line.fontSize);
            Assert.Equal(Color.red, line.color);
            Seconds(0.4f);
            Assert.InRange(Alpha(story, "Line"), 0.4f, 0.6f);
            Seconds(1.6f);
            Assert.InRange(Alpha(story, "Line"), 0.4f, 0.6f);
            Seconds(0.8f);
            Assert.Equal(0f, Alpha(story, "Line"));

            // Dialogue: the box fades in, the text types, holds, fades out.
            story.Dialogue("你好\nHi", 0.5f);
            Seconds(0.35f);
            Assert.Equal(1f, Alpha(story, "Dialogue"));
            Assert.Equal("你", Shows(story, "Dialogue/Text"));
            Seconds(0.3f);
            Assert.Equal("你好\n<size=26>Hi</size>", Shows(story, "Dialogue/Text"));
            Seconds(1.2f);
            Assert.Equal(0f, Alpha(story, "Dialogue"));

            // Fades: the colour switches at once and the alpha runs from where it was; a
            // blackout takes over the fade, holds and clears; zero seconds sets the target.
            story.FadeTo(Color.red, 0.6f, 1f);
            Assert.Equal(Color.red.r, FadeColor(story).r);
            Assert.Equal(0f, FadeColor(story).g);
            Seconds(0.5f);
            Assert.InRange(story.FadeAlpha, 0.25f, 0.35f);
            story.Blackout(0.2f, 0.5f, 0.3f, Color.white);
            Seconds(0.4f);
            Assert.Equal(Color.white, FadeColor(story));
            Seconds(0.8f);
            Assert.Equal(new Color(1f, 1f, 1f, 0f), FadeColor(story));
            story.StartCoroutine(story.FadeRoutine(Color.black, 0.7f, 0f));
            Assert.Equal(new Color(0f, 0f, 0f, 0.7f), FadeColor(story));

            // Paper storm: the sheets fly right across the screen and are gone after it.
            story.PaperStorm(1f, 10);
            Transform paper = story.transform.Find("Paper Storm");
            Assert.Equal(10, paper.childCount);
            var sheet = (RectTransform)paper.GetChild(0);
            float from = sheet.anchoredPosition.x;
            Assert.Equal("fx_paper", sheet.GetComponent<Image>().sprite.name);
            Seconds(0.5f);
            Assert.True(sheet.anchoredPosition.x > from + 200f);
            Seconds(0.6f);
            Assert.Equal(0, paper.childCount);

            // Hint: the latest owner holds it at its world point; a stale clear does nothing.
            var a = new GameObject("A");
            var b = new GameObject("B");
            story.Hint(a, new Vector3(3f, 0f, 0f), "荡秋千\nSwing");
            Assert.Equal("荡秋千\nSwing", story.CurrentHint);
            Assert.Equal("荡秋千\n<size=17>Swing</size>", Shows(story, "Hint/Text"));
            Seconds(0.3f);
            Assert.Equal(1f, Alpha(story, "Hint"));
            Assert.True(((RectTransform)story.transform.Find("Hint")).anchoredPosition.x > 0f);
            story.Hint(b, Vector3.zero, "跳\nJump");
            story.ClearHint(a);
            Assert.Equal("跳\nJump", story.CurrentHint);
            story.ClearHint(b);
            Assert.Null(story.CurrentHint);
            Seconds(0.3f);
            Assert.Equal(0f, Alpha(story, "Hint"));
        }

        // ---- rules ----

        [Fact]
        public void RichText_TypedVisibleLengthAndBilingual()
        {
            // Tags cost nothing, line breaks are not counted, open tags close in reverse order.
            Assert.Equal("ab<size=20>c</size>", StoryUI.Typed("ab<size=20>cd</size>", 3));
            Assert.Equal("<b><i>x</i></b>", StoryUI.Typed("<b><i>xy</i></b>", 1));
            Assert.Equal("a\nb", StoryUI.Typed("a\nbc", 2));
            Assert.Equal("a<b", StoryUI.Typed("a<bc", 3));
            Assert.Equal("", StoryUI.Typed("abc", 0));
            Assert.Equal(3, StoryUI.VisibleLength("a\n<size=2>bc</size>"));
            Assert.Equal(4, StoryUI.VisibleLength("a<bc"));

            // The English half rides beneath, smaller, never under 12.
            Assert.Equal("中\n<size=32>En</size>", StoryUI.Bilingual("中\nEn", 64, 0.5f));
            Assert.Equal("中\n<size=12>En\nMore</size>", StoryUI.Bilingual("中\nEn\nMore", 10));
            Assert.Equal("中", StoryUI.Bilingual("中\n", 40));
            Assert.Equal("中文", StoryUI.Bilingual("中文", 40));
            Assert.Null(StoryUI.Bilingual(null, 40));
        }

        [Fact]
        public void Beats_FireOnce_BelowTheirMaxY_OneHeldSceneAtATime()
        {
            OneShotDirector d = OneShotScene();
            SkipOpening(d);
            Put(200f);
            Seconds(8f);

            // A held pose that comes while another holds her is dropped.
            Put(302f);
            Assert.Equal(1, Played("breath_in"));
            Put(469f);
            Assert.Equal(1, Played("breath_in"));

            Put(522f);
            Assert.Equal(1, Played("bell"));
            Put(500f);
            Put(522f);
            Assert.Equal(1, Played("bell"));

            // The fall's card only below y -1.5; reality's breath only at y 2 or below.
            Put(1181f, 2f);
            Assert.Equal("06", Shows(d.Story, "Chapter/Number"));
            Put(1181f, -2f);
            Assert.Equal("07", Shows(d.Story, "Chapter/Number"));
            Seconds(4f);
            Put(1608.2f, 4f);
            Assert.Null(d.Rabbit.ForcedPose);
            Put(1608.2f, 1.5f);
            Assert.Equal("breathe", d.Rabbit.ForcedPose);
        }

        [Fact]
        public void Director_WithoutPlayer_DisablesItself()
        {
            var d = new GameObject("OneShot").AddComponent<OneShotDirector>();
            Seconds(0.5f);
            Assert.False(d.enabled);
            Assert.Same(d, OneShotDirector.Instance);
            Assert.Null(d.Story);
            Assert.Null(Object.FindAnyObjectByType<StoryUI>());
        }

        [Fact]
        public void Director_WithoutOpening_FadesInKeepsInputAndHerFirstInputGetsHerUp()
        {
            Player();
            var d = new GameObject("OneShot").Add<OneShotDirector>("playOpening", false);
            var input = Her().GetComponent<PlayerInputRouter>();
            Seconds(0.25f);
            Assert.InRange(d.Story.FadeAlpha, 0.4f, 0.6f);
            Assert.True(input.GameplayInputEnabled);
            Seconds(1.6f);
            Assert.Equal("01", Shows(d.Story, "Chapter/Number"));
            Assert.Equal("", Shows(d.Story, "Title/Logo"));
            // Her first input gets her up.
            Assert.Equal("down", d.Rabbit.ForcedPose);
            Press(Key.D);
            Engine.Frame();
            Assert.Null(d.Rabbit.ForcedPose);
        }
    }
}
