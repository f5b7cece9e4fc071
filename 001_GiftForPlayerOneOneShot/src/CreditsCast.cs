/*
 * Waits until a GraduationSequence reports Started and a GameObject named "CreditsPanel" exists,
 * then runs a timed coroutine that spawns groups of sprite walkers as UI Images parented to that
 * panel. Update moves each walker right at its own speed every frame and cycles its animation
 * through a fixed frame range. It removes a walker once it is 200 units past the panel's width.
 * The walkers list is the shared state: Spawn only adds to it and Update only removes from it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GiftForPlayerOne.OneShot
{
    /// 片尾：角色们一队一队从屏幕左侧走到右侧。
    public sealed class CreditsCast : MonoBehaviour
    {
        /// <summary>
        /// Cached after the first successful lookup, so the scene search repeats each frame only
        /// until a GraduationSequence is found.
        /// </summary>
        GraduationSequence ending;
        RectTransform panel;
        /// <summary>
        /// Set once, after which Update skips the setup block and only animates walkers.
        /// </summary>
        bool started;
        readonly List<Walker> walkers = new List<Walker>();

        void Update()
        {
            if (!started)
            {
                if (ending == null) ending = FindAnyObjectByType<GraduationSequence>();
                // Keeps polling until the sequence has started; panel must be assigned before
                // Parade runs, because Spawn returns without spawning while panel is null.
                if (ending == null || !ending.Started) return;
                var go = GameObject.Find("CreditsPanel"); if (go == null) return;
                panel = (RectTransform)go.transform; started = true;
                StartCoroutine(Parade());
            }
            // Falls back to 1920 if the panel object is destroyed later.
            float w = panel != null ? panel.rect.width : 1920;
            // Iterating backwards lets RemoveAt drop an entry without skipping the next one.
            for (int i = walkers.Count - 1; i >= 0; i--)
            {
                var wk = walkers[i];
                // Unity's null check also catches a RectTransform whose object was destroyed
                // elsewhere, so such walkers are dropped instead of touched.
                if (wk.rect == null) { walkers.RemoveAt(i); continue; }
                wk.rect.anchoredPosition += new Vector2(wk.speed * Time.deltaTime, 0f);
                // Phase grows by 7 per second, so the sprite frame changes about seven times a
                // second.
                wk.phase += Time.deltaTime * 7.0f;
                // Example: first 2, count 4, phase 9.3 gives 2 + (9 % 4) = 3, so the frames cycle
                // through indices 2 to 5.
                int f = wk.first + ((int)wk.phase % wk.count);
                wk.image.sprite = wk.frames[f];
                // Anchors sit at the panel's bottom-left, so x is measured from its left edge and
                // w + 200 is off the right side.
                if (wk.rect.anchoredPosition.x > w + 200f)
                {
                    Destroy(wk.rect.gameObject);
                    walkers.RemoveAt(i);
                }
            }
        }

        IEnumerator Parade()
        {
            yield return new WaitForSeconds(4.0f);
            // 兔熊猫狗各一个经过
            var cast = new (string sheet, string hex)[]
            {
                ("npc_rabbit", "#F28DA2"), ("npc_bear", "#7EC4CF"), ("npc_cat", "#F6D365"), ("npc_dog", "#A3D977"),
            };
            // Each group starts further left by a fixed step (startX -= 110 yields -230, -340, ...),
            // so members enter one after another at the same speed.
            float startX = -120f;
            // This group spawns at x = -230, -340, -450 and -560, uses frames 2 to 5, moves at 170
            // per second and is 150 tall.
            foreach (var c in cast) { Spawn(c.sheet, 2, 4, Mood.Hex(c.hex), startX -= 110f, 170f, 150f); }
            yield return new WaitForSeconds(7.0f);
            // 无脸兔
            Spawn("npc_rabbit_faceless", 2, 4, new Color(0.85f, 0.87f, 0.92f, 0.5f), -140f, 150f, 150f);
            yield return new WaitForSeconds(5.0f);
            // 暗色剪影的队伍
            string[] dark = { "npc_bear", "npc_cat", "npc_rabbit", "npc_dog", "npc_cat", "npc_bear" };
            startX = -120f;
            // The six silhouettes start 70 apart, at x = -190 through -540, and move at 190 per
            // second.
            foreach (var s in dark) { Spawn(s, 2, 4, Mood.Hex("#4A4F57"), startX -= 70f, 190f, 140f); }
            yield return new WaitForSeconds(7.0f);
            // 狗换三种颜色走过
            startX = -120f;
            foreach (var h in new[] { "#E4572E", "#2EC4B6", "#F2B134" })
            {
                // The three dogs start at x = -240, -360 and -480.
                Spawn("npc_dog", 2, 4, Mood.Hex(h), startX -= 120f, 200f, 150f);
            }
            yield return new WaitForSeconds(8.0f);
            // 兔子的各个阶段：从大学到幼儿园
            startX = -120f;
            foreach (var g in new[] { "college", "high", "middle", "primary", "kinder" })
            {
                // These sheets use six frames starting at index 2 and start at x = -270, -420,
                // -570, -720 and -870; "kinder" is drawn 150 tall and the others 175.
                Spawn("rabbit_" + g, 2, 6, Color.white, startX -= 150f, 140f, g == "kinder" ? 150f : 175f);
            }
        }

        void Spawn(string sheet, int first, int count, Color tint, float startX, float speed, float height)
        {
            var frames = OneShotAssets.Sheet(sheet);
            // Skips sheets too short for the requested range; for example, first 2 with count 6
            // needs at least 8 frames.
            if (frames.Length < first + count || panel == null) return;
            var go = new GameObject(sheet, typeof(RectTransform));
            var rt = (RectTransform)go.transform; rt.SetParent(panel, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0, 0);
            var f0 = frames[first];
            // A sprite frame 40 pixels tall ends up exactly height units tall, and the width
            // scales by the same factor.
            float scale = height / 40f;
            // Converts the sprite's pixel pivot into the normalized pivot a RectTransform expects,
            // so the anchored position refers to the same point on every frame.
            rt.pivot = new Vector2(f0.pivot.x / f0.rect.width, f0.pivot.y / f0.rect.height);
            rt.sizeDelta = new Vector2(f0.rect.width * scale, f0.rect.height * scale);
            rt.anchoredPosition = new Vector2(startX, 24f);
            var img = go.AddComponent<Image>();
            img.sprite = frames[first]; img.color = tint; img.raycastTarget = false;
            // A random starting phase in [0, 3) keeps walkers in one group from stepping in
            // lockstep.
            walkers.Add(new Walker { rect = rt, image = img, frames = frames, first = first, count = count,
                speed = speed, phase = Random.value * 3.0f });
        }

        /// <summary>
        /// A class rather than a struct, so the phase changes Update makes through the list entry
        /// persist.
        /// </summary>
        sealed class Walker
        {
            public RectTransform rect; public Image image; public Sprite[] frames; public int first;
            public int count; public float speed; public float phase;
        }
    }
}
