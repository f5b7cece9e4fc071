// Stand-in for the Unity engine API, so the game's scripts build and run without Unity.
// Renderers, materials and animators hold the values the game sets; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var c in source.colors) colors[c.Key] = c.Value; }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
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
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => colors[id] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => colors.TryGetValue(id, out Color c) ? c : Color.clear;
        public bool isEmpty => colors.Count == 0;
        public void Clear() => colors.Clear();
        internal void CopyTo(MaterialPropertyBlock other) { other.colors.Clear(); foreach (var c in colors) other.colors[c.Key] = c.Value; }
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public void GetPropertyBlock(MaterialPropertyBlock properties) => block.CopyTo(properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyTo(block);
    }

    public sealed class Animator : Behaviour
    {
        private readonly List<string> triggers = new List<string>();
        /// <summary>Host side: the triggers set so far, in order.</summary>
        public IReadOnlyList<string> Triggers => triggers;
        public void SetTrigger(string name) => triggers.Add(name);
    }
}
