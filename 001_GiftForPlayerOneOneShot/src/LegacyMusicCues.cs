/*
 * Builds a list of music cues keyed by world x. Each cue gives a clip or null, a start offset into
 * the clip, a target volume, a fade time, the anchor it was placed from, and a label with a note.
 * Positions come from named anchors, and some cues are offsets from other anchors. The list is not
 * sorted here, so its order is the order of the Add calls, which rises by x when only fallbacks
 * apply.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// 按距离切换的配乐提示；clip 为 null 表示淡到静音。
    public static class LegacyMusicCues
    {
        /// <summary>
        /// start is an offset into the clip in seconds; the later school cues pass 150 and 96.
        /// </summary>
        public struct Cue { public float x, volume, fade, start; public string clip, anchor, name, note; }

        public static List<Cue> Build()
        {
            // Each anchor position comes from OneShotDirector.AnchorX by name, with the number as
            // the fallback x when that anchor is not resolved.
            float midStart = AnchorX("TRG_MiddleSchoolStart", 300f), collegeStart = AnchorX("TRG_CollegeLostStart", 800f),
                  abyssCam = AnchorX("TRG_FallStart", 1180f), reality = AnchorX("TRG_RealityEnter", 1607f);
            var cues = new List<Cue>();
            // Parameter order (x, clip, start, volume, fade, ...) differs from the field order, so
            // arguments must follow the parameters.
            void Add(float x, string clip, float start, float volume, float fade, string anchor, string name, string note)
                => cues.Add(new Cue { x = x, clip = clip, start = start, volume = volume, fade = fade, anchor = anchor, name = name, note = note });

            // 沉默一：午睡室
            Add(-1000f, null, 0, 0, 2.0f, null, "NapRoom", "the nap room: almost silence");
            // 幼儿园室外：童年主题（延续到小学）
            Add(AnchorX("CUE_KinderOutdoor", 57f), "music_childhood", 0, 0.75f, 1.5f, "CUE_KinderOutdoor", "Kindergarten",
                "the door opens: sound opens up (runs on through primary school)");
            // 初中起：校园主题（中学与高中共用）
            Add(midStart, "music_school", 0, 0.75f, 3.0f, "TRG_MiddleSchoolStart", "School", "rules, noise, pressure (middle and high school)");
            // 沉默二：考试厅
            Add(AnchorX("CUE_ExamHall", collegeStart - 45), null, 0, 0, 1.0f, "CUE_ExamHall", "ExamSilence",
                "the exam: only pens and the clock");
            // 考完冲向校门：校园主题从 150 秒处接上
            Add(AnchorX("CUE_GateRun", collegeStart - 32), "music_school", 150, 0.85f, 1.2f, "CUE_GateRun", "GateRun",
                "exam over: everyone runs for the gate");
            // 大学遗失：音乐停下（0.7s）
            Add(collegeStart - 2f, null, 0, 0, 0.7f, "TRG_CollegeLostStart", "CollegeEmpty", "through the gate: everything pulls away");
            // 逃离：校园主题从 96 秒处接上
            Add(AnchorX("B_TransitionStart", 1050f), "music_school", 96, 0.85f, 2.0f, "B_TransitionStart", "Escape",
                "escape: the old answer again");
            // 坠落：音乐抽空
            Add(abyssCam + .5f, null, 0, 0, 1.8f, "TRG_FallStart", "Abyss", "the fall: music drained away (the stage, the night)");
            // 铅笔追逐：创造主题
            Add(AnchorX("TRG_PencilChaseStart", 1322.5f), "music_create", 0, 0.85f, 4f, "TRG_PencilChaseStart", "Create", "the pencil; it opens fully in Create");
            // 现实：回到童年主题（晚 2 秒进入）
            Add(reality + 2f, "music_childhood", 0, 0.70f, 5.0f, "TRG_RealityEnter", "Reality",
                "the dream isn't gone, only brought home");
            Add(AnchorX("TRG_GraduationStart", 1854f), "music_graduation", 0, 0.85f, 4f, "TRG_GraduationStart", "Graduation", "the end of the tutorial");
            return cues;
        }
        /// <summary>
        /// Both cue builders forward to the same director lookup, so a name resolves to the same x
        /// for music and for expressions.
        /// </summary>
        internal static float AnchorX(string name, float fallback) => OneShotDirector.AnchorX(name, fallback);
    }
}
