using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace GiftForPlayerOne.OneShot
{
    // One rabbit sheet on ONE pixel scale. This is the whole contract an art pipeline needs: frame size,
    // the line her feet stand on, where the anchor sits, and how the import must be configured so the
    // sheet is never shrunk behind our back.
    //
    //   what it is                          where it comes from
    //   frame width / height                `frameWidth`, `frameHeight` -- every frame is this cell
    //   ground baseline (feet line)         `groundBaselinePixels`, px from the cell's BOTTOM
    //   sprite anchor (pivot)               derived from baseline + pivot X; never edit by eye in the scene
    //   filter                              `filterMode`            (Point for pixel art)
    //   compression                         `compression`           (Uncompressed for pixel art)
    //   max texture size, never shrink      `FittingMaxSize` + `autoMaxSize` (2048 / 4096 / 8192 / 16384)
    //   frames on the sheet                 `minimumCoreFrameCount` (0-45 today; a sheet may have more)
    //
    // The pivot X is the rabbit's central vertical axis, as a fraction of the cell's width from its LEFT
    // edge. It is the same no matter which way she faces, so it should land on a whole pixel.
    //
    // It is configuration and containment only: pixel values, texture-import options and validation.
    // No pixels, no frames, no animation -- the artists own those, and `RabbitPlayback` still owns timing.
    [CreateAssetMenu(menuName = "A Gift for Player One/Rabbit Sprite Layout", fileName = "RabbitSpriteLayout")]
    public sealed class RabbitSpriteLayout : ScriptableObject
    {
        [Header("Cell (every frame the same)")]
        [Min(1)] public int frameWidth = 64;
        [Min(1)] public int frameHeight = 64;

        /// <summary>
        /// With 64 px frames, 20 pixels per unit makes a cell 3.2 world units tall.
        /// </summary>
        [Tooltip("Pixels per world unit. 20 = the rabbit's pixels keep their size in the world.")]
        [Min(0.01f)] public float pixelsPerUnit = 20f;

        [Header("Anchor (the ground line)")]
        [Tooltip("Pixels from the bottom of the cell up to the line her feet stand on.")]
        [Min(0)] public int groundBaselinePixels = 8;

        [Tooltip("0 = left edge of the cell, 0.5 = centre, 1 = right edge.")]
        [Range(0f, 1f)] public float pivotX = 0.5f;

        [Header("Texture import")]
        public FilterMode filterMode = FilterMode.Point;
        public Compression compression = Compression.Uncompressed;
        public bool mipMaps = false;
        [Tooltip("Pick the smallest max size (2048 / 4096 / 8192 / 16384) the sheet fits in, so it is never shrunk.")]
        public bool autoMaxSize = true;
        [Tooltip("Used only when Auto Max Size is off. A sheet wider than this is shrunk by Unity: a warning is given.")]
        public int maxTextureSize = 4096;

        public enum Compression { Uncompressed, LowQuality, NormalQuality, HighQuality }

        [Header("Expected sheet")]
        [Tooltip("The core frames every rabbit sheet must have (0-45 today). A sheet may have more (new states such as Cry are added after them); whether every frame the animation profile uses exists is checked on import. 0 = do not check.")]
        [FormerlySerializedAs("expectedFrameCount")]
        [Min(0)] public int minimumCoreFrameCount = 46;

        // Unity's largest texture size.
        public const int LargestTextureSize = 16384;

        /// <summary>
        /// Pivot in normalised cell space: an 8 px baseline in a 64 px cell gives (0.5, 0.125).
        /// </summary>
        public Vector2 Pivot => new Vector2(pivotX, (float)groundBaselinePixels / Mathf.Max(1, frameHeight));
        public Vector2 PivotPixels => new Vector2(pivotX * frameWidth, groundBaselinePixels);

        // The frame's own rectangle in the sheet (frames are laid out in one left-to-right row).
        public Rect FrameRect(int index) => new Rect(index * frameWidth, 0, frameWidth, frameHeight);

        // The smallest power-of-two max size that still holds the sheet, or -1 if even 16k is too small.
        public static int FittingMaxSize(int width, int height)
        {
            int side = Mathf.Max(width, height);
            // Only 2048, 4096, 8192 and 16384 are returned; a 3000 px sheet gets 4096.
            for (int size = 2048; size <= LargestTextureSize; size *= 2)
                if (side <= size) return size;
            return -1;
        }

        public int MaxSizeFor(int width, int height) => autoMaxSize ? FittingMaxSize(width, height) : maxTextureSize;

        // The rules every layout must keep, one finding per broken rule.
        public List<string> Validate()
        {
            var findings = new List<string>();
            if (frameWidth < 1 || frameHeight < 1)
                findings.Add($"cell is {frameWidth}x{frameHeight}.");
            if (pixelsPerUnit <= 0f)
                findings.Add($"pixels per unit is {pixelsPerUnit}.");
            if (groundBaselinePixels < 0 || groundBaselinePixels >= frameHeight)
                findings.Add($"ground baseline {groundBaselinePixels}px is outside the {frameHeight}px cell.");
            if (pivotX < 0f || pivotX > 1f)
                findings.Add($"pivot X {pivotX} is outside the cell.");
            // With a 64 px cell, pivot X 0.5 lands on pixel 32 and passes; 0.51 lands on 32.64 and
            // is reported.
            if (!Mathf.Approximately(pivotX * frameWidth, Mathf.Round(pivotX * frameWidth)))
                findings.Add($"pivot X lands between pixels ({pivotX * frameWidth:F2}px): pixel art will shimmer when she turns.");
            // A manual size is valid only if it is itself one of the fitting sizes, which this
            // round-trip checks.
            if (!autoMaxSize && FittingMaxSize(maxTextureSize, 0) != maxTextureSize)
                findings.Add($"max texture size {maxTextureSize} is not 2048 / 4096 / 8192 / 16384.");
            return findings;
        }

        public List<string> ValidateSheet(string sheetName, int width, int height)
        {
            var findings = new List<string>();
            if (width % frameWidth != 0)
                findings.Add($"{sheetName}: width {width}px is not a whole number of {frameWidth}px frames ({width / (float)frameWidth:F2}).");
            if (height != frameHeight)
                findings.Add($"{sheetName}: height {height}px, the layout's cell is {frameHeight}px (one row of frames expected).");
            // Guarded against a zero width so a broken layout cannot divide by zero here.
            int frames = width / Mathf.Max(1, frameWidth);
            if (minimumCoreFrameCount > 0 && frames < minimumCoreFrameCount)
                findings.Add($"{sheetName}: {frames} frames, a rabbit sheet needs at least the {minimumCoreFrameCount} core frames.");
            int maxSize = MaxSizeFor(width, height);
            if (maxSize < 0)
                findings.Add($"{sheetName}: {width}x{height}px is larger than Unity's largest texture ({LargestTextureSize}px). Split the sheet.");
            else if (Mathf.Max(width, height) > maxSize)
                findings.Add($"{sheetName}: {width}px is wider than max size {maxSize}: Unity would shrink it and break the frames.");
            return findings;
        }

        public const string ResourcesPath = "Animation/RabbitSpriteLayout";
        public const string AssetPath = "Assets/OneShot/Resources/Animation/RabbitSpriteLayout.asset";

        static RabbitSpriteLayout cachedProject;
        static bool lookedForProject;
        /// <summary>
        /// Resets the caches when the domain is not reloaded, so each play session starts with a
        /// fresh lookup.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() { cachedProject = null; lookedForProject = false; }

        // The layout the project commits to, or the production default until someone creates it.
        public static RabbitSpriteLayout Project
        {
            get
            {
                // The lookup runs once per play session; a missing asset is not searched for again
                // until statics reset.
                if (cachedProject == null && !lookedForProject)
                {
                    lookedForProject = true;
                    cachedProject = Resources.Load<RabbitSpriteLayout>(ResourcesPath);
                }
                return cachedProject != null ? cachedProject : Production;
            }
        }

        static RabbitSpriteLayout cachedProduction;

        // The production 64x64 layout.
        public static RabbitSpriteLayout Production
        {
            get
            {
                if (cachedProduction == null)
                    cachedProduction = Make("Rabbit Sprite Layout (production 64x64)", 64, 64, 8);
                return cachedProduction;
            }
        }

        // The original 32x40 cell, for sheets that never moved to 64x64.
        static RabbitSpriteLayout cachedLegacy;

        public static RabbitSpriteLayout Legacy
        {
            get
            {
                if (cachedLegacy == null) cachedLegacy = Make("Rabbit Sprite Layout (legacy 32x40)", 32, 40, 0);
                return cachedLegacy;
            }
        }

        // The project layout when the sheet matches it, the legacy one for a 40px sheet, otherwise the
        // project layout.
        public static RabbitSpriteLayout ForSheetHeight(int height)
        {
            var project = Project;
            // The project layout is checked first, so a project layout 40 px tall wins over the
            // legacy one.
            return height == project.frameHeight ? project
                : height == Legacy.frameHeight ? Legacy
                : project;
        }

        static RabbitSpriteLayout Make(string name, int w, int h, int baseline)
        {
            var layout = ScriptableObject.CreateInstance<RabbitSpriteLayout>();
            layout.name = name;
            // Built in memory only: never saved and never unloaded.
            layout.hideFlags = HideFlags.DontSave;
            layout.frameWidth = w;
            layout.frameHeight = h;
            // Only cell size and baseline are set; pivot, import options and frame count keep
            // their field defaults.
            layout.groundBaselinePixels = baseline;
            return layout;
        }
    }
}
