/*
 * Holds one named set of values for lighting, fog, post effects, camera, music level, shadows and
 * particle and ambient-sound intensities, serializable for editing. Lerp blends two sets field by
 * field with t clamped to 0..1. Copy clones a set by lerping it with itself at t 0, then applies
 * an optional edit. Hex parses an HTML color string and returns magenta when parsing fails.
 */
using System;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// 一组可调的画面/氛围参数（mood），可在两组之间插值。
    [Serializable]
    public sealed class Mood
    {
        /// <summary>
        /// The name is not blended; Lerp takes a's name below t 0.5 and b's from 0.5 on.
        /// </summary>
        public string name;

        public Color light = Color.white;
        public float lightIntensity = 1f;
        public Color ambient = new Color(0.6f, 0.6f, 0.65f);

        public Color fog = new Color(0.8f, 0.85f, 0.9f);
        public float fogStart = 30f, fogEnd = 90f;

        public float exposure = 0f;
        /// <summary>
        /// saturation, contrast, fov, height and all particle and sound levels start at 0 unless
        /// set.
        /// </summary>
        public float saturation;
        public float contrast;
        public Color filter = Color.white;
        public float bloom = 0.8f;
        public float vignette = 0.25f;
        public float grain = 0.12f;
        public float aberration = 0f;

        public Color spriteTint = Color.white;

        public float fov;
        public float height;

        public float musicLevel = 1f;

        // —— 阴影 ——
        public float shadowAngle = -40f;   // 阳光方向角（度）
        public float shadowLength = 1f;    // 阴影长度系数

        // —— 粒子与环境声强度 ——
        public float motes;     // 光尘
        public float leaves;    // 树叶
        public float paper;     // 稿纸
        public float rain;      // 雨滴
        public float petals;    // 花瓣
        public float stars;     // 星星
        public float fireflies; // 萤火虫
        public float sparks;    // 火花
        public float confetti;  // 彩纸屑
        public float room;      // 室内声学
        public float playground; // 操场声
        public float wind;      // 风声
        public float rainLoop;  // 雨声循环
        public float night;     // 夜间音效层
        public float crowd;     // 人群底噪
        public float applause;  // 掌声
        public float breath;    // 喘息
        public float tick;      // 计时器嘀嗒
        public float writing;   // 书写声
        public float heart;     // 心跳声

        /// <summary>
        /// Returns a new Mood and leaves both inputs unchanged; t 1.5 acts as 1. Example: bloom 0.8
        /// to 0.2 at t 0.25 gives 0.65.
        /// </summary>
        public static Mood Lerp(Mood a, Mood b, float t)
        {
            t = Mathf.Clamp01(t);
            // Each field must be listed here; a field left out gets its default value both in
            // blends and in Copy clones.
            return new Mood
            {
                name = t < 0.5f ? a.name : b.name,
                light = Color.Lerp(a.light, b.light, t),
                lightIntensity = Mathf.Lerp(a.lightIntensity, b.lightIntensity, t),
                ambient = Color.Lerp(a.ambient, b.ambient, t),
                fog = Color.Lerp(a.fog, b.fog, t),
                fogStart = Mathf.Lerp(a.fogStart, b.fogStart, t),
                fogEnd = Mathf.Lerp(a.fogEnd, b.fogEnd, t),
                exposure = Mathf.Lerp(a.exposure, b.exposure, t),
                saturation = Mathf.Lerp(a.saturation, b.saturation, t),
                contrast = Mathf.Lerp(a.contrast, b.contrast, t),
                filter = Color.Lerp(a.filter, b.filter, t),
                bloom = Mathf.Lerp(a.bloom, b.bloom, t),
                vignette = Mathf.Lerp(a.vignette, b.vignette, t),
                grain = Mathf.Lerp(a.grain, b.grain, t),
                aberration = Mathf.Lerp(a.aberration, b.aberration, t),
                spriteTint = Color.Lerp(a.spriteTint, b.spriteTint, t),
                fov = Mathf.Lerp(a.fov, b.fov, t),
                height = Mathf.Lerp(a.height, b.height, t),
                musicLevel = Mathf.Lerp(a.musicLevel, b.musicLevel, t),
                shadowAngle = Mathf.Lerp(a.shadowAngle, b.shadowAngle, t),
                shadowLength = Mathf.Lerp(a.shadowLength, b.shadowLength, t),
                motes = Mathf.Lerp(a.motes, b.motes, t),
                leaves = Mathf.Lerp(a.leaves, b.leaves, t),
                paper = Mathf.Lerp(a.paper, b.paper, t),
                rain = Mathf.Lerp(a.rain, b.rain, t),
                petals = Mathf.Lerp(a.petals, b.petals, t),
                stars = Mathf.Lerp(a.stars, b.stars, t),
                fireflies = Mathf.Lerp(a.fireflies, b.fireflies, t),
                sparks = Mathf.Lerp(a.sparks, b.sparks, t),
                confetti = Mathf.Lerp(a.confetti, b.confetti, t),
                room = Mathf.Lerp(a.room, b.room, t),
                playground = Mathf.Lerp(a.playground, b.playground, t),
                wind = Mathf.Lerp(a.wind, b.wind, t),
                rainLoop = Mathf.Lerp(a.rainLoop, b.rainLoop, t),
                night = Mathf.Lerp(a.night, b.night, t),
                crowd = Mathf.Lerp(a.crowd, b.crowd, t),
                applause = Mathf.Lerp(a.applause, b.applause, t),
                breath = Mathf.Lerp(a.breath, b.breath, t),
                tick = Mathf.Lerp(a.tick, b.tick, t),
                writing = Mathf.Lerp(a.writing, b.writing, t),
                heart = Mathf.Lerp(a.heart, b.heart, t),
            };
        }

        /// 复制一份再局部改。
        public Mood Copy(string newName, Action<Mood> edit = null)
        {
            // Lerping a value with itself at t 0 returns it unchanged, and all fields are floats,
            // Colors or a string, so the clone shares no mutable state with the source.
            var clone = Lerp(this, this, 0f);
            clone.name = newName;
            // The edit acts on the clone, so the source Mood stays as it was.
            edit?.Invoke(clone);
            return clone;
        }

        public static Color Hex(string hex)
        {
            Color c;
            // An unparseable string yields magenta rather than throwing.
            return ColorUtility.TryParseHtmlString(hex, out c) ? c : Color.magenta;
        }
    }
}
