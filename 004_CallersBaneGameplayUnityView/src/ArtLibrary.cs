/*
 * reads art from the streaming-assets root and the download cache and turns it into textures,
 * meshes and materials for the Unity view. each loader first checks the art cache by a prefixed
 * string key, then goes to disk; single image files go through LoadTexture, which caches by file
 * path, so two keys naming one file share one Texture2D. a failed load returns null and caches
 * nothing, so the next call tries the disk again. LoadedArt builds frame meshes on first use
 * through ToMesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CallersBane.Gameplay.Client;
using CallersBane.Gameplay.Client.Art;
using UnityEngine;

namespace CallersBane.Gameplay.UnityView {
    //the texture and description of one animation bundle; the meshes are built on demand and shared
    public sealed class LoadedArt {
        public readonly string Key;
        public readonly UnitAnimDescription Description;
        public readonly Texture2D Texture;
        readonly Dictionary<FrameMesh, Mesh> meshes = new Dictionary<FrameMesh, Mesh>();

        public LoadedArt(string key, UnitAnimDescription description, Texture2D texture) {
            Key = key;
            Description = description;
            Texture = texture;
        }

        /// <summary>
        /// null for a null frame; otherwise the first call builds the mesh, named after Key, and
        /// later calls return that same instance, so every view showing this art shares it.
        /// </summary>
        public Mesh MeshFor(FrameMesh frame) {
            if (frame == null) { return null; }
            Mesh mesh;
            if (!meshes.TryGetValue(frame, out mesh)) { meshes[frame] = mesh = ArtLibrary.ToMesh(frame, Key); }
            return mesh;
        }
    }

    //where everything is loaded from: files are read off disk as raw bytes, decoded into textures
    //and cached by path and key
    public static class ArtLibrary {
        /// <summary>
        /// keyed by "bundle:", "preview:" or "bundled:" plus an id or name; textures are keyed by
        /// file path instead.
        /// </summary>
        static readonly Dictionary<string, LoadedArt> art = new Dictionary<string, LoadedArt>();
        static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        static Shader shader;

        /// <summary>
        /// read lazily from Unity's paths; a set value is used as is, and setting null brings back
        /// the default on the next read. entries already cached from the old root stay until
        /// ClearCache.
        /// </summary>
        public static string StreamingRoot { get { return streamingRoot ?? (streamingRoot = Path.Combine(Application.streamingAssetsPath, "CallersBane")); } set { streamingRoot = value; } }
        public static string CacheRoot { get { return cacheRoot ?? (cacheRoot = Application.persistentDataPath + "/download-data/"); } set { cacheRoot = value; } }
        static string streamingRoot, cacheRoot;

        public static void ClearCache() {
            art.Clear();
            textures.Clear();
        }

        //a unit's animation bundle: streamingassets/anim/<id>.zip, or already extracted under the cache
        public static LoadedArt UnitBundle(long bundleId) {
            var key = "bundle:" + bundleId;
            LoadedArt loaded;
            if (art.TryGetValue(key, out loaded)) { return loaded; }
            var zip = Path.Combine(Path.Combine(StreamingRoot, "anim"), bundleId + ".zip");
            var folder = CacheRoot + CardArt.BundleUnzipPathFor(bundleId);
            if (!File.Exists(zip) && !Directory.Exists(folder)) { return null; }
            try {
                var description = UnitAnimDescription.FromProtoFolder(folder);
                // the extracted folder is tried first; only if it gives no description is the zip
                // unpacked into it and read again. if the folder is unusable and the zip is
                // missing, ReadAllBytes throws and the catch below runs.
                if (description == null) { BundleZip.ExtractTo(File.ReadAllBytes(zip), folder); description = UnitAnimDescription.FromProtoFolder(folder); }
                if (description == null) { return null; }
                var texture = LoadTexture(folder + "/sprites.png", key, TextureFormat.ARGB32);
                if (texture == null) { return null; }
                texture.filterMode = FilterMode.Trilinear;
                texture.anisoLevel = 0;
                return art[key] = new LoadedArt(key, description, texture);
            } catch (Exception e) {
                Debug.LogWarning("CallersBane: animation bundle " + bundleId + " failed to load (" + e.Message + "); showing the preview");
                // deleting the folder makes the next call extract the zip afresh rather than
                // reread the same files; an error while deleting is ignored so null is still
                // returned.
                try { if (Directory.Exists(folder)) { Directory.Delete(folder, true); } } catch (Exception) { }
                return null;
            }
        }

        //the still shown before a bundle is downloaded: AnimationPreviewImageId
        //(with its AnimationPreviewInfo), or failing that the card portrait
        public static LoadedArt Preview(CardType type) {
            var key = "preview:" + type.Id;
            LoadedArt loaded;
            if (art.TryGetValue(key, out loaded)) { return loaded; }
            var info = CardArt.PreviewModifier(type.AnimationPreviewInfo);
            Texture2D texture = null;
            if (type.AnimationPreviewImageId.HasValue) {
                texture = LoadTexture(Path.Combine(Path.Combine(StreamingRoot, "img"), type.AnimationPreviewImageId.Value + ".png"), key, TextureFormat.RGB24);
            }
            if (texture == null && type.CardImageId.HasValue) {
                texture = LoadTexture(Path.Combine(Path.Combine(StreamingRoot, "img"), type.CardImageId.Value + ".png"), key, TextureFormat.RGB24);
                // with the portrait, the preview scale is kept but the offsets become
                // CardImageFallbackX and CardImageFallbackY.
                info = new ScalePos(info.Scale, CardArt.CardImageFallbackX, CardArt.CardImageFallbackY);
            }
            if (texture == null) { return null; }
            // this texture is the shared one from LoadTexture, so the clamp holds wherever the
            // same file is loaded.
            texture.wrapMode = TextureWrapMode.Clamp;
            return art[key] = new LoadedArt(key, UnitAnimDescription.FromImageAndRect(texture.width, texture.height, info.OffsetX, info.OffsetY, info.Scale), texture);
        }

        //built-in effect animations, zipped under streamingassets/builtin
        public static LoadedArt Builtin(string name) {
            // lowercasing makes "Fire" and "fire" one cache entry and one file; a '/' in the name
            // picks a subfolder of builtin.
            name = name.ToLowerInvariant();
            var key = "bundled:" + name;
            LoadedArt loaded;
            if (art.TryGetValue(key, out loaded)) { return loaded; }
            var zip = Path.Combine(Path.Combine(StreamingRoot, "builtin"), name.Replace('/', Path.DirectorySeparatorChar) + ".zip");
            if (!File.Exists(zip)) { return null; }
            try {
                // the zip is read in memory, not extracted, and needs spritespos.bytes,
                // anims.bytes and sprites.png; any exception is logged and gives null.
                var files = BundleZip.Read(File.ReadAllBytes(zip));
                var description = UnitAnimDescription.FromBundleFiles(files["spritespos.bytes"], files["anims.bytes"]);
                var texture = new Texture2D(8, 8, TextureFormat.ARGB32, false);
                if (!texture.LoadImage(files["sprites.png"])) { return null; }
                texture.filterMode = FilterMode.Trilinear;
                texture.anisoLevel = 5;
                return art[key] = new LoadedArt(key, description, texture);
            } catch (Exception e) {
                Debug.LogWarning("CallersBane: built-in animation " + name + " failed to load: " + e.Message);
                return null;
            }
        }

        //one element's crystal: streamingassets/crystals/<element><stage>.png (clamped)
        public static Texture2D Crystal(string resource, string stage) {
            var texture = LoadTexture(Path.Combine(Path.Combine(StreamingRoot, "crystals"), resource + stage + ".png"), "crystal:" + resource + stage, TextureFormat.ARGB32);
            if (texture != null) { texture.wrapMode = TextureWrapMode.Clamp; }
            return texture;
        }

        //streamingassets/backgrounds
        public static Texture2D Background(BattleBackground bg) {
            var texture = LoadTexture(Path.Combine(Path.Combine(StreamingRoot, "backgrounds"), bg.FileName), "background:" + bg.Name, TextureFormat.RGB24);
            if (texture != null) { texture.wrapMode = TextureWrapMode.Clamp; }
            return texture;
        }

        //the battlefield tile
        public static Texture2D HexTile() {
            return LoadTexture(Path.Combine(StreamingRoot, "hexagon_standard.png"), "hexagon_standard", TextureFormat.ARGB32);
        }

        static Texture2D LoadTexture(string path, string key, TextureFormat format) {
            Texture2D texture;
            if (textures.TryGetValue(path, out texture)) { return texture; }
            if (!File.Exists(path)) { return null; }
            // 8x8 is only a placeholder size, since LoadImage replaces size and pixels with the
            // decoded file. a failed decode returns null uncached, and key only names the texture,
            // so a shared file keeps the first caller's key as its name.
            texture = new Texture2D(8, 8, format, false);
            if (!texture.LoadImage(File.ReadAllBytes(path))) { return null; }
            texture.name = key;
            textures[path] = texture;
            return texture;
        }

        //the frame as a mesh: its positions, uvs and colors as they are, every normal facing +z
        public static Mesh ToMesh(FrameMesh f, string name) {
            var vertices = new Vector3[f.VertexCount];
            var uvs = new Vector2[f.VertexCount];
            var colors = new Color[f.VertexCount];
            var normals = new Vector3[f.VertexCount];
            for (int v = 0; v < f.VertexCount; v++) {
                // the frame's arrays are flat, three floats per position and two per uv, so vertex
                // 2 reads Vertices[6..8] and Uvs[4..5]; colors are one entry per vertex.
                vertices[v] = new Vector3(f.Vertices[3 * v], f.Vertices[3 * v + 1], f.Vertices[3 * v + 2]);
                uvs[v] = new Vector2(f.Uvs[2 * v], f.Uvs[2 * v + 1]);
                var c = f.Colors[v];
                colors[v] = new Color(c.R, c.G, c.B, c.A);
                normals[v] = new Vector3(0, 0, 1);
            }
            var mesh = new Mesh { name = name, vertices = vertices, uv = uvs, colors = colors, normals = normals, triangles = f.Triangles };
            mesh.RecalculateBounds();
            return mesh;
        }

        public static Shader SpriteShader {
            get {
                // Resources is tried before Shader.Find; if both fail, shader stays null and the
                // lookup repeats on the next access.
                if (shader == null) { shader = (Shader)UnityEngine.Resources.Load("CallersBane/Shaders/Sprite", typeof(Shader)) ?? Shader.Find("CallersBane/Sprite"); }
                return shader;
            }
        }

        public static Material NewMaterial(Texture texture, int originalRenderQueue, Color tint) {
            // each call makes a new Material that its caller owns and must destroy; _Color and
            // _Lerp start at white and 0, and only _Tint varies.
            var material = new Material(SpriteShader) { mainTexture = texture };
            material.SetColor("_Tint", tint);
            material.SetColor("_Color", Color.white);
            material.SetFloat("_Lerp", 0);
            material.renderQueue = RenderQueue(originalRenderQueue);
            return material;
        }

        //maps the game's own render order values onto render queues
        public static int RenderQueue(int original) {
            // the tests run top down, so each value takes the first range it fits: below 100 adds
            // 1000 (50 gives 1050), 100 to 8999 gives 2600, 9000 to 9999 gives 3010, 10000 to
            // 89989 gives 3050 plus at most 39 (10005 gives 3055), 89990 to 89999 gives 3090 to
            // 3099, 90000 to 93999 gives 3100 plus the excess capped at 3990, 94000 to 95999 gives
            // 4000 plus at most 990, and 96000 up gives 5000.
            if (original < 100) { return 1000 + original; }
            if (original < 9000) { return 2600; }
            if (original >= 96000) { return 5000; }
            if (original >= 94000) { return 4000 + Math.Min(990, original - 94000); }
            if (original >= 90000) { return Math.Min(3990, 3100 + (original - 90000)); }
            if (original >= 89990) { return 3090 + (original - 89990); }
            if (original >= 10000) { return 3050 + Math.Min(39, original - 10000); }
            if (original >= 9000) { return 3010; }
            return 3000;
        }

        public static Color ToColor(Rgba c) { return new Color(c.R, c.G, c.B, c.A); }
    }
}
