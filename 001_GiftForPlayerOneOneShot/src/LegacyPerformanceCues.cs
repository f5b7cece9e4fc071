/*
 * Builds a list of x-positioned Feeling cues from named anchors and sorts it by x. Resolve picks
 * the feeling that applies at a point: the cue with the greatest x not beyond the point wins. A
 * point inside a box around the fall zone, below y -1.5, gets LookDown instead. FallingArea builds
 * the same expanded box as a Rect.
 */
using System.Collections.Generic;
using UnityEngine;
using Feeling = GiftForPlayerOne.OneShot.RabbitSprite.Feeling;

namespace GiftForPlayerOne.OneShot
{
    /// 兔子的表情提示：随兔子当前 x 解析进行中的那条情绪，掉落区另有规则。
    public static class LegacyPerformanceCues
    {
        /// <summary>
        /// anchor records which name x was derived from; note is text only and takes no part in
        /// resolving.
        /// </summary>
        public struct Cue { public float x; public Feeling feeling; public string anchor; public string note; }

        public static List<Cue> Build()
        {
            // Positions come from OneShotDirector.AnchorX by anchor name, with these numbers as
            // fallbacks.
            float prim = AnchorX("TRG_PrimarySchoolStart", 110), mid = AnchorX("TRG_MiddleSchoolStart", 300),
                  high = AnchorX("TRG_HighSchoolStart", 520), college = AnchorX("TRG_CollegeLostStart", 800),
                  trans = AnchorX("B_TransitionStart", 1050), abyssIn = AnchorX("TRG_AbyssReached", 1216),
                  abyssOut = AnchorX("Trophy Trip", 1277.6f), create = AnchorX("TRG_CreateStart", 1410),
                  asc = AnchorX("TRG_AscendingStart", 1518), reality = AnchorX("TRG_RealityEnter", 1607),
                  grad = AnchorX("TRG_GraduationStart", 1854);
            var cues = new List<Cue>();
            void Add(float x, Feeling f, string anchor, string note = null)
                => cues.Add(new Cue { x = x, feeling = f, anchor = anchor, note = note });

            // 门外：笑
            Add(AnchorX("CUE_KinderOutdoor", 57), Feeling.Happy, "CUE_KinderOutdoor", "the door opens: outdoors");
            // The offset is applied after lookup, so this cue lands 3 units before wherever the
            // door resolves, 91 by fallback.
            Add(AnchorX("CUE_Door", 94) - 3, Feeling.Normal, "CUE_Door", "the kindergarten door");
            Add(prim, Feeling.Happy, "TRG_PrimarySchoolStart", "它笑得很开心，无拘无束");
            // 中学
            Add(mid, Feeling.Normal, "TRG_MiddleSchoolStart");
            // 可能性：惊喜
            Add(AnchorX("CUE_Possibility", mid + 64), Feeling.Amazed, "CUE_Possibility", "surprised, excited, still running");
            // By fallbacks, 300 + 110 + 32 = 442. That lies past the Watched cue at 438, so the
            // order of the Add calls differs from the order by x.
            Add(AnchorX("CUE_PossibilityMore", mid + 110) + 32, Feeling.Frown, "CUE_PossibilityMore", "too much; brows knit");
            Add(AnchorX("CUE_Watched", mid + 138), Feeling.Timid, "CUE_Watched", "head down, sliding forward small");
            // By fallbacks this lands at 300 + 190 + 2 = 492.
            Add(AnchorX("CUE_CompanionMeet", mid + 190) + 2, Feeling.Happy, "CUE_CompanionMeet", "she meets the companion");
            Add(AnchorX("CUE_CompanionWave", mid + 230) + 6, Feeling.Normal, "CUE_CompanionWave");
            // 高中：开场平静
            Add(high, Feeling.Normal, "TRG_HighSchoolStart");
            Add(AnchorX("CUE_HighLoop4", high + 150), Feeling.Tired, "CUE_HighLoop4", "smaller, tired steps");
            Add(AnchorX("CUE_Rally", high + 250), Feeling.Normal, "CUE_Rally");
            // 考试
            Add(AnchorX("CUE_ExamHall", college - 45), Feeling.Tired, "CUE_ExamHall", "the exam");
            Add(AnchorX("CUE_GateRun", college - 32), Feeling.Sprint, "CUE_GateRun", "exam over: everyone runs for the gate");
            Add(college, Feeling.Normal, "TRG_CollegeLostStart");
            // 逃离与深渊
            Add(trans, Feeling.Sprint, "B_TransitionStart", "filling the empty by running (intensity still grows with distance in the director)");
            Add(abyssIn, Feeling.Normal, "TRG_AbyssReached");
            // 台上：开心
            Add(abyssIn + 10, Feeling.Happy, "TRG_AbyssReached", "the stage");
            Add(abyssOut + 1, Feeling.Normal, "Trophy Trip", "after the trophy");
            // 创造：惊奇
            Add(create, Feeling.Amazed, "TRG_CreateStart");
            // 升华：明亮
            Add(asc, Feeling.Happy, "TRG_AscendingStart");
            // 回家
            Add(reality, Feeling.Normal, "TRG_RealityEnter");
            Add(grad, Feeling.Happy, "TRG_GraduationStart");
            // Resolve depends on ascending order, and offsets like the +32 above break call order.
            // List.Sort is not stable, so cues that resolve to the same x have no fixed order.
            cues.Sort((a, b) => a.x.CompareTo(b.x));
            return cues;
        }

        /// 掉落区向外扩出的判定范围（没有掉落区时为空）
        public static Rect FallingArea(Rect fallZone)
            => fallZone.width <= 0f ? new Rect()
               : Rect.MinMaxRect(fallZone.xMin - 1f, fallZone.yMin - 1f, fallZone.xMax + 6f, -1.5f);

        /// 解析到 x 为止的最后一条情绪（最后遇见的提示生效）；处在掉落区判定范围内时低头往下看。
        public static Feeling Resolve(List<Cue> cues, Rect fallZone, Vector2 p)
        {
            // Points before the first cue stay Normal.
            Feeling f = Feeling.Normal;
            // Example with fallbacks at x 450: the scan passes 364 Amazed, 438 Timid and 442
            // Frown, then stops short of 492, so the result is Frown.
            foreach (var c in cues)
                if (p.x >= c.x) f = c.feeling;
            // Same bounds as FallingArea, but both x ends are inclusive and both y ends are strict
            // here.
            bool fall = fallZone.width > 0f && p.x >= fallZone.xMin - 1f && p.x <= fallZone.xMax + 6f
                        && p.y < -1.5f && p.y > fallZone.yMin - 1f;
            return fall ? Feeling.LookDown : f;
        }
        internal static float AnchorX(string name, float fallback) => OneShotDirector.AnchorX(name, fallback);
    }
}
