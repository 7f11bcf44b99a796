// Stand-in for the game engine (UnityEngine): the engine is not on these machines. Assets are blank placeholders that
// hold no pixels, sound or shader code: a texture knows its size, a sound its length, a text asset its text.
// Resources reads them from the folder that Resources.Root names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32, RGBA32, RGB24 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Bilinear, Trilinear }

    public class Texture : Object
    {
        internal int w, h;

        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D white;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { w = width; h = height; }

        /// <summary>A 4x4 white texture.</summary>
        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "white" };

        public void SetPixels32(Color32[] colors) { }
        public void Apply() { }

        /// <summary>Takes the size from PNG or JPEG data; false (size kept) for any other data.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data is null || data.Length < 4) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = Int(data, 16, 4);
                h = Int(data, 20, 4);
                return true;
            }
            if (data[0] != 0xFF || data[1] != 0xD8) return false;
            for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + Int(data, i + 2, 2))
            {
                int marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = Int(data, i + 5, 2);
                    w = Int(data, i + 7, 2);
                    return true;
                }
            }
            return false;
        }

        static int Int(byte[] data, int at, int bytes)
        {
            int v = 0;
            for (int i = 0; i < bytes; i++) v = (v << 8) | data[at + i];
            return v;
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { w = width; h = height; }

        public void Release() { }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public Color[] colors { get; set; }
        public Vector3[] normals { get; set; }
        public int[] triangles { get; set; }

        public void RecalculateBounds() { }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> named = new Dictionary<string, Shader>();

        /// <summary>A blank shader of that name (one per name): shaders have no code here.</summary>
        public static Shader Find(string name)
        {
            if (!named.TryGetValue(name, out var shader) || shader == null) named[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        internal Shader shader { get; }
        public Color color { get => properties.TryGetValue("_Color", out var c) ? (Color)c : Color.white; set => properties["_Color"] = value; }
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }
        public int renderQueue { get; set; } = 2000;

        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
    }

    public sealed class AudioClip : Object
    {
        /// <summary>Seconds; read from a WAV header, 0 for other sound data.</summary>
        public float length { get; private set; }

        internal static AudioClip FromBytes(string name, byte[] data)
        {
            var clip = new AudioClip { name = name };
            if (data is null || data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
                return clip;
            int byteRate = 0;
            for (int at = 12; at + 8 <= data.Length; at += 8 + BitConverter.ToInt32(data, at + 4))
            {
                string chunk = Encoding.ASCII.GetString(data, at, 4);
                if (chunk == "fmt " && at + 16 <= data.Length) byteRate = BitConverter.ToInt32(data, at + 16);
                if (chunk == "data" && byteRate > 0) { clip.length = BitConverter.ToInt32(data, at + 4) / (float)byteRate; break; }
            }
            return clip;
        }
    }

    public sealed class Font : Object { }

    public sealed class TextAsset : Object
    {
        internal TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    /// <summary>
    /// Assets under Resources.Root, found by path without extension ("a/b" is Root/a/b.txt, Root/a/b.png, ...). Text files
    /// give a TextAsset, PNG/JPEG files a Texture2D, sound files an AudioClip, .guiskin/.mat/.shader/.ttf files a blank
    /// skin, material, shader or font; a typed load of any other file gives a blank asset of that type. A missing asset
    /// gives null. Each asset is loaded once and handed out again.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Type> kinds = new Dictionary<string, Type>
        {
            [".txt"] = typeof(TextAsset), [".json"] = typeof(TextAsset), [".bytes"] = typeof(TextAsset), [".xml"] = typeof(TextAsset),
            [".csv"] = typeof(TextAsset), [".html"] = typeof(TextAsset), [".yaml"] = typeof(TextAsset), [".fnt"] = typeof(TextAsset),
            [".png"] = typeof(Texture2D), [".jpg"] = typeof(Texture2D), [".jpeg"] = typeof(Texture2D),
            [".wav"] = typeof(AudioClip), [".ogg"] = typeof(AudioClip), [".mp3"] = typeof(AudioClip),
            [".guiskin"] = typeof(GUISkin), [".mat"] = typeof(Material), [".shader"] = typeof(Shader), [".ttf"] = typeof(Font), [".otf"] = typeof(Font),
        };

        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The folder that stands for the engine's Resources folders.</summary>
        public static string Root { get => root; set { root = value; loaded.Clear(); } }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(root, path);
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            var files = new List<string>(Directory.EnumerateFiles(dir, name + ".*"));
            files.Sort(StringComparer.Ordinal);
            foreach (var file in files)
            {
                if (Path.GetFileNameWithoutExtension(file) != name) continue;
                var asset = Make(file, systemTypeInstance);
                if (asset is not null) return asset;
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>Every asset of type T in the folder and its subfolders, by path.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            string dir = Path.Combine(root, path);
            if (!Directory.Exists(dir)) return found.ToArray();
            var files = new List<string>(Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            foreach (var file in files) if (Make(file, typeof(T)) is T asset) found.Add(asset);
            return found.ToArray();
        }

        static Object Make(string file, Type type)
        {
            kinds.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out var kind);
            Type make = kind is not null ? (type.IsAssignableFrom(kind) ? kind : null)
                : !type.IsAbstract && type != typeof(Object) && typeof(Object).IsAssignableFrom(type) ? type : null;
            if (make is null) return null;
            if (loaded.TryGetValue((file, make), out var asset) && asset != null) return asset;
            string name = Path.GetFileNameWithoutExtension(file);
            if (make == typeof(TextAsset)) asset = new TextAsset(File.ReadAllText(file));
            else if (make == typeof(Texture2D))
            {
                var texture = new Texture2D(0, 0, TextureFormat.RGBA32, false);
                texture.LoadImage(File.ReadAllBytes(file));
                asset = texture;
            }
            else if (make == typeof(AudioClip)) asset = AudioClip.FromBytes(name, File.ReadAllBytes(file));
            else if (make == typeof(Material)) asset = new Material(null);
            else asset = (Object)Activator.CreateInstance(make, true);
            asset.name = name;
            return loaded[(file, make)] = asset;
        }
    }
}
