using System;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// Paints the tiled backdrop layers behind the play plane, one span per
    /// chapter of the route, each tinted to its mood. Parallax is distance:
    /// each layer sits at its own depth with its scale compensated so its
    /// apparent size stays the same. Purely visual.
    /// </summary>
    public sealed class BackdropPainter : MonoBehaviour
    {
        public const string RootName = "ONESHOT_Backdrops";
        private const float Ppu = 14f;
        /// <summary>The camera's distance behind the play plane; the
        /// perspective denominator.</summary>
        private const float CameraBack = 22f;
        /// <summary>Eye height above the ground, the height around which
        /// pushed-back layers are rescaled.</summary>
        private const float EyeHeight = 4f;
        private Material material;
        private Material litMaterial;

        /// <summary>Sky layers take the plain sprite material; every other
        /// layer takes the world material.</summary>
        public static bool IsSkyLayer(string sheet) =>
            sheet == "sky" || sheet == "clouds" || sheet == "stars";

        /// <summary>
        /// `anchorX` returns the x of a named marker, or the given fallback when there is none. Later
        /// fallbacks build on earlier results, so their order matters.
        /// </summary>
        public void Paint(Func<string, float, float> anchorX, Material spriteMaterial, Material worldMaterial = null)
        {
            material = spriteMaterial;
            litMaterial = worldMaterial != null ? worldMaterial : spriteMaterial;
            float pri = anchorX("TRG_PrimarySchoolStart", 110f), mid = anchorX("TRG_MiddleSchoolStart", 300f);
            float high = anchorX("TRG_HighSchoolStart", 520f), gate = anchorX("TRG_CollegeLostStart", 800f);
            float transition = anchorX("B_TransitionStart", 1050f), ground = anchorX("TRG_BreakingGroundStart", 1130f);
            float black = anchorX("TRG_BlackNightEnter", 1292f), asc = anchorX("TRG_AscendingStart", 1518f);
            float reality = anchorX("TRG_RealityEnter", 1607f), career = anchorX("TRG_InternshipStart", 1684f);
            float grad = anchorX("TRG_GraduationStart", 1854f);
            float cueStreet = anchorX("CUE_PrimaryStreet", pri + 86f), cueRiver = anchorX("CUE_PrimaryRiver", pri + 142f);
            float cueEve = anchorX("CUE_PrimaryEvening", mid - 40f), cueScores = anchorX("CUE_Scores", mid + 120f);
            float cueCompanion = anchorX("CUE_Companion", mid + 177f), cueGateRun = anchorX("CUE_GateRun", gate - 30f);
            float cueLoop1 = anchorX("CUE_HighLoop1", high), cueLoop3 = anchorX("CUE_HighLoop3", high + 68f), cueLoop5 = anchorX("CUE_HighLoop5", high + 136f);

            // Arguments are sheet, start x, end x, bottom y, nominal depth, tint and alpha. Later
            // calls for the same span stack over earlier ones at equal sortingOrder.
            Layer("clouds", 57f, pri, 5.5f, 11.4f, "#FFFFFF", 0.95f);
            Layer("hills_far", 57f, pri, -0.6f, 11.2f, "#BFD9A0");
            Layer("trees", 57f, pri, -0.4f, 10.2f, "#7FB86A");
            Layer("clouds", pri, mid, 6.5f, 11.5f, "#FFFFFF", 0.9f);
            Layer("hills_far", pri, cueEve, -0.8f, 11.3f, "#C9DDB8");
            Layer("city", cueStreet - 10f, cueStreet + 80f, -0.5f, 11f, "#E0D0C0");
            Layer("trees", cueRiver - 10f, mid, -0.5f, 10.4f, "#88B070");
            Layer("hills_far", cueEve, mid, -0.8f, 11.3f, "#E8B888");
            Layer("school", mid, cueScores, -0.5f, 11.0f, "#E4E6E2");
            Layer("clouds", mid, cueScores, 7.0f, 11.5f, "#FFFFFF", 0.7f);
            Layer("hills_far", cueCompanion, high, -0.6f, 11.2f, "#F0A878");
            Layer("trees", cueCompanion, high, -0.4f, 10.4f, "#B8704A");
            Layer("school", cueLoop1, cueLoop3, -0.5f, 11f, "#D6DAE0");
            Layer("city_lit", cueLoop3, cueLoop5, -0.5f, 11.3f, "#3A4868");
            Layer("stars", cueLoop3, cueLoop5, 5.0f, 11.8f, "#FFFFFF", 0.7f);
            Layer("school", cueLoop5, gate, -0.5f, 11f, "#E0E2E4");
            Layer("trees", cueGateRun, gate, -0.4f, 10.4f, "#C88A60");
            Layer("hills_far", gate, transition, -1.0f, 11.4f, "#D8E0E6", 0.8f);
            Layer("pines", transition - 20f, ground, -0.4f, 11f, "#5B7A58");
            Layer("pines", transition, ground - 10f, -0.4f, 9.8f, "#3F6045");
            Layer("pines", ground - 10f, ground + 50f, -0.4f, 10.8f, "#F2F4F0", 0.9f);
            // A bottom y below −50 moves the layer into the low band whose eye height is −126, as
            // chosen in Layer.
            Layer("stars", black - 20f, asc + 90f, -127f, 11.8f, "#FFFFFF", 0.95f);
            Layer("hills_far", black, asc, -130.6f, 11.3f, "#161C3A");
            Layer("hills_near", black + 118f, asc, -130.6f, 10.9f, "#4F6A9A");
            Layer("clouds", reality, grad, 7.0f, 11.5f, "#FFFFFF", 0.85f);
            Layer("trees", reality, career, -0.4f, 10.5f, "#9DB897");
            Layer("city", career - 10f, grad, -0.5f, 11.0f, "#C0C8D2");
            Layer("sakura", grad - 10f, grad + 460f, -0.4f, 10.6f, "#F4B8CC");
            Layer("sakura", grad + 20f, grad + 460f, -0.4f, 11.4f, "#F8D4DE", 0.9f);
            Layer("clouds", grad, grad + 460f, 7.5f, 11.6f, "#FFFFFF", 0.9f);
            Layer("crowd", grad + 30f, grad + 110f, -0.3f, 7.5f, "#2A2E40");
        }

        /// <summary>Each layer's own distance behind the play plane: sky
        /// layers farthest, hills and skyline behind them, trees and
        /// blossoms nearer. Unknown sheets keep their given depth.</summary>
        private static float Distance(string sheet, float z)
        {
            switch (sheet)
            {
                case "stars": return 72f;
                case "clouds": return 62f;
                case "hills_far": return 48f;
                case "hills_near": return 34f;
                case "city": case "city_lit": return 28f;
                case "school": return 24f;
                // The nominal z picks between a near and a far variant of the same sheet.
                // Thresholds sit between the z values used in Paint.
                case "pines": return z < 10.5f ? 15f : 21f;
                case "trees": return z < 10.3f ? 14f : 19f;
                case "sakura": return z < 11f ? 13f : 19f;
                default: return z;
            }
        }

        private void Layer(string sheet, float x0, float x1, float baseY, float z, string hex, float alpha = 1f)
        {
            // An empty or reversed span paints nothing.
            if (x1 <= x0) return;
            Sprite s = Resources.Load<Sprite>("Sprites/bg_" + sheet);
            if (s == null)
            {
                Texture2D tex = OneShotAssets.Texture("bg_" + sheet);
                // With no sprite and no texture the layer is silently skipped.
                if (tex == null) return;
                // The pivot is bottom-left, so x0 is the left edge and baseY the bottom edge.
                s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0f, 0f), Ppu);
            }
            float dist = Distance(sheet, z);
            // Scale keeps apparent size as the layer is pushed back. Clouds at z 11.4 go to
            // distance 62: (62+22)/(11.4+22) = 84/33.4 ≈ 2.51.
            float scale = (dist + CameraBack) / (z + CameraBack);
            float eye = (baseY < -50f ? -130f : 0f) + EyeHeight;
            GameObject go = new GameObject($"Backdrop {sheet} {x0:0}-{x1:0}");
            go.transform.SetParent(transform, false);
            // Y is scaled away from eye height, so a layer keeps its place on screen relative to
            // the horizon. Z becomes the real distance.
            go.transform.position = new Vector3(x0, eye + (baseY - eye) * scale, dist);
            go.transform.localScale = new Vector3(scale, scale, 1f);
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = s;
            sr.drawMode = SpriteDrawMode.Tiled;
            sr.tileMode = SpriteTileMode.Continuous;
            // The tile width is divided by scale so the world-space span still equals x1 − x0.
            sr.size = new Vector2((x1 - x0) / scale, s.rect.height / s.pixelsPerUnit);
            Color c = Mood.Hex(hex);
            c.a = alpha;
            sr.color = c;
            sr.sharedMaterial = IsSkyLayer(sheet) ? material : litMaterial;
            sr.sortingOrder = -20;
        }
    }
}
