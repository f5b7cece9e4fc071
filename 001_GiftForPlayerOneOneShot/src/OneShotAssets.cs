using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// Read-only resolver over the committed art assets: sprite sheets, single sprites, textures,
    /// audio clips and the sprite materials with their per-depth variants.
    /// </summary>
    public static class OneShotAssets
    {
        public const int FrameWidth = 32, FrameHeight = 40;
        public const float PixelsPerUnit = 20f;

        /// <summary>Baked sprite material (Resources path).</summary>
        public const string BakedMaterialPath = "Materials/OneShotSprite";
        /// <summary>Depth-lit sprite material (Resources path).</summary>
        public const string DepthLitMaterialPath = "Materials/OneShotSpriteDepthLit";
        /// <summary>z below this uses the foreground variant, z above BackgroundZ the background one.</summary>
        public const float ForegroundZ = -1.1f;
        public const float BackgroundZ = 3.3f;
        static readonly Dictionary<string, Sprite[]> sheets = new Dictionary<string, Sprite[]>();
        static readonly Dictionary<string, Sprite> singles = new Dictionary<string, Sprite>();
        static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
        static readonly Dictionary<Material, RuntimeSet> runtimeSets = new Dictionary<Material, RuntimeSet>();
        static readonly Dictionary<Material, Material> cloneToBase = new Dictionary<Material, Material>();

        static Material particleBase;
        static RuntimeSet fallbackSet;
        static Material bakedBase;
        static Material depthLitBase;

        // A RuntimeSet = one base material's mid/fg/bg instance trio.
        public sealed class RuntimeSet { public Material Base; public Material Mid, Foreground, Background; }

        /// <summary>How the foreground and background band colours derive from the mid tint.</summary>
        [System.Serializable]
        public sealed class BandTint
        {
            [Tooltip("Legacy unlit look: the foreground falls to a near-black silhouette (tint * 0.3 mixed with the ambient).")]
            public bool silhouetteForeground;
            [Tooltip("Foreground = mid tint * this (ignored when silhouetteForeground is on).")]
            [Range(0f, 1.5f)]
            public float foregroundOfMid = 0.75f;
            [Tooltip("Background = mid tint pulled this far toward the fog colour (0 = the shader's own aerial perspective only).")]
            [Range(0f, 1f)]
            public float backgroundFogPull;

            public static BandTint LegacyUnlit
            {
                get { return new BandTint { silhouetteForeground = true, foregroundOfMid = 0.75f, backgroundFogPull = 0.12f }; }
            }

            public static BandTint DepthLitDefault
            {
                get { return new BandTint { silhouetteForeground = false, foregroundOfMid = 0.75f, backgroundFogPull = 0f }; }
            }

            public void Resolve(Color mid, Color tint, Color ambient, Color fog, out Color foreground, out Color background)
            {
                // In silhouette mode the foreground ignores mid and foregroundOfMid. For example,
                // with a tint of 1 and an ambient of 1 each channel is lerp(0.3, 0.25, 0.4) =
                // 0.28.
                foreground = silhouetteForeground ? Color.Lerp(tint * 0.3f, ambient * 0.25f, 0.4f) : mid * foregroundOfMid;
                // Alpha is forced opaque because the multiply and lerp above would otherwise scale
                // the input alpha.
                foreground.a = 1f;
                // With backgroundFogPull at 0, the background equals the mid tint.
                background = Color.Lerp(mid, fog, backgroundFogPull);
                background.a = 1f;
            }
        }

        /// <summary>
        /// Clearing at subsystem registration drops references held over from a previous play
        /// session when domain reload is disabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void ResetStatics()
        {
            sheets.Clear();
            singles.Clear();
            clips.Clear();
            runtimeSets.Clear();
            cloneToBase.Clear();
            fallbackSet = null;
            bakedBase = null;
            depthLitBase = null;
            lightMaterial = null;
            particleBase = null;
        }

        public static Material BakedMaterial
        {
            // A failed load leaves the field null, so the next access tries Resources.Load again.
            get { return bakedBase != null ? bakedBase : (bakedBase = Resources.Load<Material>(BakedMaterialPath)); }
        }
        public static Material DepthLitMaterial
        {
            get { return depthLitBase != null ? depthLitBase
                    : (depthLitBase = Resources.Load<Material>(DepthLitMaterialPath)); }
        }

        /// <summary>True for the family root materials (baked and depth-lit).</summary>
        public static bool IsMoodBase(Material m)
        { return m != null && (m == BakedMaterial || m == DepthLitMaterial); }

        /// <summary>A clone's recorded base, the material itself if it is a family root, otherwise null.</summary>
        public static Material BaseOf(Material m)
        {
            if (m == null) return null;
            if (cloneToBase.TryGetValue(m, out var b)) return b;
            if (IsMoodBase(m)) return m;
            return null;
        }

        /// <summary>All runtime sets created so far, plus the fallback set if one exists.</summary>
        public static IEnumerable<RuntimeSet> RuntimeSets
        {
            get
            {
                foreach (var s in runtimeSets.Values) yield return s;
                if (fallbackSet != null) yield return fallbackSet;
            }
        }

        /// <summary>The runtime set for a base material (resolved through BaseOf); falls back to the
        /// baked material, and to a Sprites/Default set when nothing is available.</summary>
        public static RuntimeSet SetFor(Material baseMaterial)
        {
            // A clone resolves to its recorded base. An unknown material is used as its own base,
            // and null uses the baked material.
            var b = BaseOf(baseMaterial) ?? baseMaterial ?? BakedMaterial;
            // This is reached only when the baked material cannot be loaded from Resources. All
            // such callers then share one Sprites/Default set.
            if (b == null)
            {
                if (fallbackSet == null)
                    fallbackSet = MakeSet(null, new Material(Shader.Find("Sprites/Default")));
                return fallbackSet;
            }
            // A set whose Mid instance has been destroyed is rebuilt instead of reused.
            if (runtimeSets.TryGetValue(b, out var set) && set.Mid != null) return set;
            return runtimeSets[b] = MakeSet(b, b);
        }

        static RuntimeSet MakeSet(Material b, Material source)
        {
            string tag = b != null ? b.name : "fallback";
            var set = new RuntimeSet
            {
                Base = b,
                Mid = new Material(source) { name = "OneShot Sprites [" + tag + "] (mood tint, runtime)" },
                Foreground = new Material(source) { name = "OneShot Sprites [" + tag + "] (foreground)" },
                Background = new Material(source) { name = "OneShot Sprites [" + tag + "] (background)" },
            };
            // The clones are registered so that passing any of them back into SetFor or BaseOf
            // resolves to the same base and set. Fallback clones are not registered, so BaseOf
            // returns null for them.
            if (b != null) { cloneToBase[set.Mid] = b; cloneToBase[set.Foreground] = b; cloneToBase[set.Background] = b; }
            return set;
        }

        /// <summary>SetFor(baseMaterial).Mid.</summary>
        public static Material RuntimeFor(Material baseMaterial) { return SetFor(baseMaterial).Mid; }

        /// <summary>The depth variant of a base material's set for the given z.</summary>
        public static Material ForDepth(Material baseMaterial, float z)
        {
            var s = SetFor(baseMaterial);
            // Both bounds are exclusive. A z of exactly -1.1 or 3.3 gets the mid variant.
            return z < ForegroundZ ? s.Foreground : z > BackgroundZ ? s.Background : s.Mid;
        }

        /// <summary>Maps an authored material to its runtime mid instance when it belongs to a known
        /// family; otherwise returns it unchanged. A null authored material uses fallbackBase.</summary>
        public static Material Runtime(Material authored, Material fallbackBase = null)
        {
            if (authored == null) return RuntimeFor(fallbackBase);
            // A material outside the known families passes through untouched. A clone or a family
            // root maps to its set's Mid.
            return BaseOf(authored) != null ? RuntimeFor(authored) : authored;
        }

        public static Material SpriteMaterial { get { return RuntimeFor(null); } }
        /// <summary>The mid material on the depth-lit family (falls back to the baked one).</summary>
        public static Material DepthLitSpriteMaterial { get { return RuntimeFor(DepthLitMaterial != null ? DepthLitMaterial : null); } }
        static Material lightMaterial;

        public static Material LightMaterial
        {
            get
            {
                if (lightMaterial != null) return lightMaterial;
                return lightMaterial = new Material(Shader.Find("Sprites/Default")) { name = "OneShot Light (runtime)" };
            }
        }

        /// <summary>A new Sprites/Default particle material textured with Sprites/fx_&lt;name&gt;.</summary>
        public static Material ParticleMaterial(string textureName)
        {
            // One shared particle base is kept, but each call returns a new material that the
            // caller owns.
            if (particleBase == null) particleBase = new Material(Shader.Find("Sprites/Default"));
            return new Material(particleBase) {
                name = "OneShot Particles " + textureName,
                mainTexture = Texture("fx_" + textureName) };
        }

        public static Material ForegroundMaterial { get { return SetFor(null).Foreground; } }

        public static Material BackgroundMaterial { get { return SetFor(null).Background; } }

        /// <summary>ForDepth on the default set.</summary>
        public static Material ForDepth(float z) { return ForDepth(null, z); }

        /// <summary>Sheet(name) — a named folder's frames sorted by the numeric suffix of the sprite
        /// name (name_0, name_1...); a single texture is sliced into fixed-size frames instead
        /// (rabbit sheets use their own layout).</summary>
        public static Sprite[] Sheet(string name)
        {
            // A cached sheet is reused only while every frame is still alive; a destroyed sprite
            // makes Valid fail, and the whole sheet is loaded again.
            if (sheets.TryGetValue(name, out var cached) && Valid(cached)) return cached;
            var folder = Resources.LoadAll<Sprite>("Sprites/" + name);
            if (folder.Length > 1)
            {
                // Frames sort by their numeric suffix, so name_10 follows name_9 rather than
                // name_1. A name with no "_digits" suffix sorts as index 0.
                System.Array.Sort(folder, (a, b) => Index(a.name).CompareTo(Index(b.name)));
                return sheets[name] = folder;
            }
            var tex = Resources.Load<Texture2D>("Sprites/" + name);
            // A missing sheet is cached as an empty array. Valid accepts an empty array, so later
            // calls return it without reloading or warning again.
            if (tex == null) { Debug.LogWarning("[OneShot] missing sprite sheet " + name); return sheets[name] = new Sprite[0]; }
            // Point filtering keeps the pixel-art frames from blurring when they are scaled.
            tex.filterMode = FilterMode.Point;
            if (name.StartsWith("rabbit_"))
            {
                var layout = RabbitSpriteLayout.ForSheetHeight(tex.height);
                // At least one frame is always made, even when the texture is narrower than one
                // frame width.
                int count = Mathf.Max(1, tex.width / layout.frameWidth);
                var rabbits = new Sprite[count];
                for (int i = 0; i < count; i++)
                    rabbits[i] = Sprite.Create(tex, layout.FrameRect(i),
                        layout.Pivot, layout.pixelsPerUnit, 0, SpriteMeshType.FullRect);
                return sheets[name] = rabbits;
            }
            // Frames are cut left to right along the bottom row. For example, a 128-pixel-wide
            // texture gives 128 / 32 = 4 frames, and any leftover width is dropped.
            int n = Mathf.Max(1, tex.width / FrameWidth);
            var frames = new Sprite[n];
            for (int i = 0; i < n; i++)
                frames[i] = Sprite.Create(tex, new Rect(i * FrameWidth, 0, FrameWidth, FrameHeight),
                    new Vector2(0.5f, 0f), PixelsPerUnit, 0, SpriteMeshType.FullRect);
            return sheets[name] = frames;
        }

        static bool Valid(Sprite[] s) { if (s == null) return false; foreach (var f in s) if (f == null) return false; return true; }
        static int Index(string spriteName)
        {
            var m = Regex.Match(spriteName, @"_(\d+)$");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        /// <summary>A single sprite by Resources name (Sprites/&lt;name&gt;); when no sprite exists, the
        /// texture of that name is wrapped in a sprite at the given ppu.</summary>
        public static Sprite Single(string name, float ppu = 16f)
        {
            // A null cached entry, whether from a failed load or a destroyed sprite, is retried on
            // every call.
            if (!singles.TryGetValue(name, out var s) || s == null)
            {
                s = Resources.Load<Sprite>("Sprites/" + name);
                if (s == null)
                {
                    var t = Texture(name);
                    if (t != null)
                        s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), ppu);
                }
                singles[name] = s;
            }
            return s;
        }

        /// <summary>Resources/Sprites/&lt;name&gt; as a Texture2D.</summary>
        public static Texture2D Texture(string name) { return Resources.Load<Texture2D>("Sprites/" + name); }

        /// <summary>An audio clip by Resources path, cached; logs a warning when missing.</summary>
        public static AudioClip Clip(string path)
        {
            // A cached null is not returned, so a missing clip is reloaded and warned about again
            // on each call.
            if (clips.TryGetValue(path, out var c) && c != null) return c;
            c = Resources.Load<AudioClip>(path);
            if (c == null) Debug.LogWarning("[OneShot] missing audio " + path);
            return clips[path] = c;
        }
    }
}
