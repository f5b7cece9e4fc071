// Stand-in for the Unity engine API, so the game's scripts build and run without Unity.
// Resources reads the files under Resources/ in the app's output folder: a PNG is a Texture2D
// (or a Sprite over all of it), a WAV an AudioClip, a .mat text file a Material. As in Unity,
// a missing asset gives null, and loading the same asset again gives the same object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<(string file, Type kind), Object> loaded = new Dictionary<(string, Type), Object>();
        private static readonly Dictionary<string, Object> builtins = new Dictionary<string, Object>();

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        // The path has no extension, as in Unity; the first file of that name that gives the type wins.
        public static Object Load(string path, Type type)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(path);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Asset(f, type)).FirstOrDefault(a => a != null);
        }

        // A folder gives every asset of the type under it; a file gives its own.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            IEnumerable<string> files = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                : Enumerable.Empty<string>();
            T one = Load<T>(path);
            return files.Select(f => Asset(f, typeof(T))).Append(one).OfType<T>().Where(a => a != null).ToArray();
        }

        // The engine's own assets (the legacy font) are plain named objects.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!builtins.TryGetValue(path, out Object found) || !found)
            {
                found = (Object)Activator.CreateInstance(typeof(T), true);
                found.name = Path.GetFileNameWithoutExtension(path);
                builtins[path] = found;
            }
            return (T)found;
        }

        private static Object Asset(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Type kind = ext == ".png" ? (type.IsAssignableFrom(typeof(Texture2D)) ? typeof(Texture2D) : type.IsAssignableFrom(typeof(Sprite)) ? typeof(Sprite) : null)
                : ext == ".wav" ? (type.IsAssignableFrom(typeof(AudioClip)) ? typeof(AudioClip) : null)
                : ext == ".mat" ? (type.IsAssignableFrom(typeof(Material)) ? typeof(Material) : null)
                : null;
            if (kind == null) return null;
            if (loaded.TryGetValue((file, kind), out Object cached) && cached) return cached;
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset;
            if (kind == typeof(Texture2D)) asset = ReadPng(file, name);
            else if (kind == typeof(Sprite))
            {
                // A texture imported as a single sprite: its whole rect, pivot at the centre, 100 px per unit.
                var tex = (Texture2D)Asset(file, typeof(Texture2D));
                asset = tex == null ? null : Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                if (asset != null) asset.name = name;
            }
            else if (kind == typeof(AudioClip)) asset = ReadWav(file, name);
            else asset = ReadMaterial(file, name);
            if (asset != null) loaded[(file, kind)] = asset;
            return asset;
        }

        // Width and height are the first fields of the IHDR chunk, big-endian, at bytes 16 and 20.
        private static Texture2D ReadPng(string file, string name)
        {
            byte[] head = new byte[24];
            using (FileStream s = File.OpenRead(file))
                if (s.Read(head, 0, 24) < 24 || Encoding.ASCII.GetString(head, 12, 4) != "IHDR")
                {
                    Debug.LogError("Resources: " + file + " is not a PNG");
                    return null;
                }
            int width = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
            int height = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
            return new Texture2D(width, height) { name = name };
        }

        // Walks the RIFF chunks for "fmt " (rate, block size) and "data" (its size).
        private static AudioClip ReadWav(string file, string name)
        {
            byte[] bytes = File.ReadAllBytes(file);
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                Debug.LogError("Resources: " + file + " is not a WAV");
                return null;
            }
            int frequency = 0, blockAlign = 0, dataSize = -1;
            for (int at = 12; at + 8 <= bytes.Length;)
            {
                string id = Encoding.ASCII.GetString(bytes, at, 4);
                int size = BitConverter.ToInt32(bytes, at + 4);
                if (id == "fmt ")
                {
                    frequency = BitConverter.ToInt32(bytes, at + 12);
                    blockAlign = BitConverter.ToInt16(bytes, at + 20);
                }
                else if (id == "data") dataSize = size;
                at += 8 + size + (size & 1);
            }
            if (blockAlign <= 0 || dataSize < 0)
            {
                Debug.LogError("Resources: " + file + " has no fmt or data chunk");
                return null;
            }
            return new AudioClip(name, dataSize / blockAlign, frequency);
        }

        // A placeholder .mat is text; a line "shader: <name>" names its shader, else Sprites/Default.
        private static Material ReadMaterial(string file, string name)
        {
            string shader = File.ReadAllLines(file).Select(l => l.Trim())
                .Where(l => l.StartsWith("shader:")).Select(l => l.Substring(7).Trim()).FirstOrDefault() ?? "Sprites/Default";
            return new Material(Shader.Find(shader)) { name = name };
        }
    }
}
