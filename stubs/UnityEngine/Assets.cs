// Stand-in for the engine's assets and rendering (which hold their values and draw nothing) and for Resources, which reads the Resources folder beside the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; } = 1;
        public int height { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public RenderTextureFormat format { get; set; }
        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; internal set; }
        public Vector4 border { get; internal set; }
        public float pixelsPerUnit { get; internal set; } = 100f;
        public Sprite() { rect = new Rect(0, 0, 1, 1); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot is stored as passed, as a fraction of the rect. The engine's Sprite.pivot
            // gives the pivot in pixels instead.
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; } = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public override string ToString() { return text; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> _Found = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name gives a shader here. It is made on first request and the same object is
        /// returned afterwards. The engine returns null for a shader it can't find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!_Found.TryGetValue(name, out shader)) _Found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> _Properties = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 3000;
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; renderQueue = source.renderQueue; name = source.name;
            _Properties = new Dictionary<string, object>(source._Properties);
        }
        internal override Object _CloneAsset() { return new Material(this); }
        T Get<T>(string property) { object v; return _Properties.TryGetValue(property, out v) && v is T ? (T)v : default(T); }
        public void SetColor(string property, Color value) { _Properties[property] = value; }
        public Color GetColor(string property) { return _Properties.ContainsKey(property) ? Get<Color>(property) : Color.white; }
        public void SetVector(string property, Vector4 value) { _Properties[property] = value; }
        public Vector4 GetVector(string property) { return Get<Vector4>(property); }
        public void SetFloat(string property, float value) { _Properties[property] = value; }
        public float GetFloat(string property) { return Get<float>(property); }
        public void SetTexture(string property, Texture value) { _Properties[property] = value; }
        public Texture GetTexture(string property) { return Get<Texture>(property); }
        public bool HasProperty(string property) { return _Properties.ContainsKey(property); }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Both Blit overloads do nothing here, so dest keeps whatever it held. The engine draws
        /// source into dest, through mat's shader when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public class Renderer : Component
    {
        Material _Material;
        public bool enabled = true;
        public Material sharedMaterial { get { return _Material; } set { _Material = value; } }
        // The engine hands out the renderer's own copy of its material on first use.
        public Material material
        {
            // Unlike the engine, this stub returns the very object held in sharedMaterial, so
            // edits made through either property show in both. A new empty material is made only
            // when none is set.
            get { if (_Material == null) _Material = new Material(); return _Material; }
            set { _Material = value; }
        }
    }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        public float startWidth, endWidth;
        public Color startColor = Color.white, endColor = Color.white;
        Vector3[] _Positions = new Vector3[0];
        public int positionCount { get { return _Positions.Length; } }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public void SetVertexCount(int count) { Array.Resize(ref _Positions, count); }
        public void SetPosition(int index, Vector3 position) { _Positions[index] = position; }
        public Vector3 GetPosition(int index) { return _Positions[index]; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 1f, nearClipPlane = -10f, farClipPlane = 10f, depth;
        public bool orthographic = true;
        public int cullingMask = -1;
        public Color backgroundColor = Color.black;
        // The first enabled, active camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Host._Objects)
                    if (go && go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera camera = go.GetComponent<Camera>();
                        if (camera && camera.enabled) return camera;
                    }
                return null;
            }
        }
    }

    // One asset per file of Host.ResourcesPath: its name is the file's name without extension.
    public static class Resources
    {
        static readonly string[] _TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        static readonly string[] _ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp" };
        internal static readonly Dictionary<string, Object> _Loaded = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            string full = Path.Combine(Host.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
            string folder = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
            if (!Directory.Exists(folder)) return null;
            var files = Directory.GetFiles(folder).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal).ToList();
            string file = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem)
                ?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase));
            return file == null ? null : Asset(file, type);
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type type)
        {
            string folder = Path.Combine(Host.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(folder)) return new Object[0];
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta"))
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ThenBy(f => f, StringComparer.Ordinal)
                .Select(f => Asset(f, type)).Where(a => a != null).ToArray();
        }

        // The same file asked as the same type gives the same object.
        static Object Asset(string file, Type type)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            Type made;
            // An image asked for as Sprite always comes back as a sprite covering the whole
            // texture with a centred pivot. In the engine, whether a sprite loads at all depends
            // on the texture's import settings.
            if (_TextExtensions.Contains(extension)) made = typeof(TextAsset);
            else if (_ImageExtensions.Contains(extension)) made = type == typeof(Sprite) ? typeof(Sprite) : typeof(Texture2D);
            else made = typeof(Object);
            if (!type.IsAssignableFrom(made)) return null;
            string key = made.Name + ":" + file;
            Object asset;
            if (_Loaded.TryGetValue(key, out asset)) return asset;
            string name = Path.GetFileNameWithoutExtension(file);
            if (made == typeof(TextAsset)) asset = new TextAsset { bytes = File.ReadAllBytes(file) };
            else if (made == typeof(Object)) asset = new Object();
            else
            {
                Texture2D texture = new Texture2D { name = name };
                ReadImageSize(file, texture);
                asset = made == typeof(Sprite) ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : texture;
            }
            asset.name = name;
            return _Loaded[key] = asset;
        }

        // The size from a PNG header; other images stay 1x1.
        static void ReadImageSize(string file, Texture2D texture)
        {
            byte[] head = new byte[24];
            using (FileStream stream = File.OpenRead(file))
                if (stream.Read(head, 0, 24) < 24 || head[1] != 'P' || head[2] != 'N' || head[3] != 'G') return;
            texture.width = Math.Max(1, (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19]);
            texture.height = Math.Max(1, (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23]);
        }
    }
}
