// Stand-in for the Unity engine API, so the game's scripts build and run without Unity.
// Renderers, materials and animators hold the values the game sets; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, Vector4> globalVectors = new Dictionary<int, Vector4>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        // Every name gives one shader object, the same each time, so materials can compare shaders.
        public static Shader Find(string name)
        {
            // Any name succeeds here, while Unity's Shader.Find returns null for a shader it
            // cannot find.
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalVector(int id, Vector4 value) => globalVectors[id] = value;
        public static Vector4 GetGlobalVector(int id) => globalVectors.TryGetValue(id, out Vector4 v) ? v : Vector4.zero;
        public static Vector4 GetGlobalVector(string name) => GetGlobalVector(PropertyToID(name));
        // Globals live for a play session; a new scene starts without them.
        internal static void ResetGlobals() => globalVectors.Clear();
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; mainTexture = source.mainTexture; foreach (var c in source.colors) colors[c.Key] = c.Value; }
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        /// <summary>
        /// True only for colors set on this material or copied from its source, while in Unity the
        /// answer depends on the properties the shader declares.
        /// </summary>
        public bool HasProperty(string name) => colors.ContainsKey(Shader.PropertyToID(name));
        public bool HasProperty(int id) => colors.ContainsKey(id);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => colors.TryGetValue(id, out Color c) ? c : Color.clear;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => colors[id] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        public void SetColor(int id, Color value) => colors[id] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => colors.TryGetValue(id, out Color c) ? c : Color.clear;
        internal void CopyTo(MaterialPropertyBlock other) { other.colors.Clear(); foreach (var c in colors) other.colors[c.Key] = c.Value; }
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public void GetPropertyBlock(MaterialPropertyBlock properties) => block.CopyTo(properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyTo(block);
    }

    public sealed class Mesh : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class MeshRenderer : Renderer { }

    // A TextMesh is drawn by the MeshRenderer that Unity adds beside it.
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public sealed class Animator : Behaviour
    {
        private readonly List<string> triggers = new List<string>();
        /// <summary>Host side: the triggers set so far, in order.</summary>
        public IReadOnlyList<string> Triggers => triggers;
        /// <summary>
        /// Only recorded here: there is no state machine, so a trigger is never consumed or reset,
        /// unlike in Unity.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
    }
}
