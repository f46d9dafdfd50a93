// Stand-in for the Unity engine: assets (Sprite, textures, TextAsset, AudioClip, Material), the
// Resources database that the host fills with Engine.AddResource, and WWW over local files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Reads the size from a PNG header; other data keeps the texture as it is.
        public bool LoadImage(byte[] data)
        {
            // Only PNG is recognized here, and only the size is kept, not the pixels. JPG data,
            // which Unity's LoadImage also decodes, returns false.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
        public override string ToString() { return text; }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// This always returns a new Shader, while Unity returns null for a shader name it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(Shader shader) { color = Color.white; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color GetColor(string name) { return properties.TryGetValue(name, out object v) ? (Color)v : new Color(0, 0, 0, 0); }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public float GetFloat(string name) { return properties.TryGetValue(name, out object v) ? (float)v : 0f; }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public Texture GetTexture(string name) { return properties.TryGetValue(name, out object v) ? (Texture)v : null; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static IEnumerable<Object> At(string path, bool orBelow)
        {
            return Engine.resources.Where(r => r.Key == path || orBelow && r.Key.StartsWith(path + "/")).Select(r => r.Value);
        }

        static T As<T>(Object o) where T : Object
        {
            return o is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent<T>() : o as T;
        }

        public static T Load<T>(string path) where T : Object
        {
            return At(path, false).Select(As<T>).FirstOrDefault(o => o != null);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return At(path, true).Select(As<T>).Where(o => o != null).ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            // The request is already done when returned and its asset is filled at once, while
            // Unity loads over later frames.
            return new ResourceRequest { asset = Load<T>(path), isDone = true };
        }
    }

    // Reads a local file (a plain path or a file:// URL) at once.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return true; } }
        public override bool keepWaiting { get { return false; } }

        public WWW(string url)
        {
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            // Every URL is read as a file path, so an http address ends with a file error in error
            // and empty bytes, while Unity's WWW downloads it.
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception e) { error = e.Message; bytes = new byte[0]; }
        }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(8, 8);
                t.LoadImage(bytes);
                return t;
            }
        }

        public Texture2D textureNonReadable { get { return texture; } }
        public void Dispose() { }
    }
}
