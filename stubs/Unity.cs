/*
 * Stand-in for the Unity engine (UnityEngine.dll), plain, with only the members the mod, the game
 * stand-in and the example call. Objects, components and textures do their real work in memory:
 * Instantiate clones an object with its components and children, a destroyed object compares equal
 * to null, textures hold real pixels and Graphics.Blit copies a region of them. The engine's own part
 * is plain too: Awake runs when a component starts on an active object, and Engine.Step is one frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpriteMeshType { FullRect, Tight }

    public class Object
    {
        private static int lastId;
        private readonly int id = ++lastId;
        internal bool destroyed;
        // Objects handed to Destroy, destroyed at the end of the frame.
        internal static readonly List<Object> pending = new List<Object>();

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;

        private static bool Gone(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => id;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject can be cloned in this stub: passing a component fails the cast,
            // where Unity clones the component's whole object and returns the matching component.
            GameObject go = Clone((GameObject)(Object)original, null, original.name + "(Clone)");
            go.transform.position = position;
            go.transform.rotation = rotation;
            // Only Awake is sent, and Engine.Step never sends Start, while Unity also calls
            // OnEnable and later Start on enabled behaviours.
            go.WakeAll();
            return (T)(Object)go;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject go = Clone((GameObject)(Object)original, parent, original.name + "(Clone)");
            go.WakeAll();
            return (T)(Object)go;
        }

        // Components get a new instance with their public fields copied (arrays as copies), and
        // children are cloned below the copy.
        private static GameObject Clone(GameObject from, Transform parent, string name)
        {
            var go = new GameObject(name);
            go.activeSelf = from.activeSelf;
            go.transform.parent = parent;
            foreach (Component c in from.components.Where(c => !(c is Transform)))
            {
                // Only public instance fields are copied, arrays shallowly, and references that
                // point inside the original object are not remapped to the clone as Unity's
                // Instantiate does.
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object v = f.GetValue(c);
                    f.SetValue(copy, v is Array a ? a.Clone() : v);
                }
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                go.Attach(copy);
            }
            foreach (Transform child in from.transform.children) Clone(child.gameObject, go.transform, child.name);
            return go;
        }

        public static void Destroy(Object obj) => pending.Add(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            obj.destroyed = true;
            // No OnDestroy message is sent to behaviours here, unlike Unity.
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed() { }

        // There are no scenes to load here, so every object already lasts.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            live.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            Component c = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy) Wake(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (activeInHierarchy) WakeAll();
        }

        internal void WakeAll()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray()) Wake(c);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.WakeAll();
        }

        private static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b) || b.awoken) return;
            b.awoken = true;
            b.Send("Awake");
        }

        internal override void OnDestroyed()
        {
            foreach (Transform child in transform.children.ToArray()) DestroyImmediate(child.gameObject);
            foreach (Component c in components.ToArray()) DestroyImmediate(c);
            transform.parent = null;
            live.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void OnDestroyed() => gameObject.components.Remove(this);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;

        // Calls the message method the behaviour declares, if any, as the engine does.
        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Position and rotation are plain fields that ignore the parent, whereas Unity's are
        /// world-space values worked out from the hierarchy.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
    }

    /// <summary>The engine's frame loop, which the host drives here.</summary>
    public static class Engine
    {
        /// <summary>One frame: the clock moves on, then Update and LateUpdate run on the enabled behaviours of active objects.</summary>
        public static void Step(float deltaTime)
        {
            Time.unscaledTime += deltaTime;
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (MonoBehaviour b in GameObject.live.ToArray().SelectMany(g => g.GetComponents<MonoBehaviour>()))
                    if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy) b.Send(message);
            foreach (Object o in Object.pending.ToArray()) Object.DestroyImmediate(o);
            Object.pending.Clear();
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random rng = new System.Random();
        public static float value => (float)rng.NextDouble();
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        private static byte Byte(float f) => (byte)Math.Round(Mathf.Clamp(f, 0f, 1f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    /// <summary>Plain: it keeps the angles it was made from.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    /// <summary>Pixels in rows from the bottom up, indexed y * width + x.</summary>
    public class Texture2D : Object
    {
        internal readonly Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public bool isReadable { get; private set; } = true;

        // Only the GPU can reach the pixels of a texture that isn't readable.
        private Color32[] Readable() => isReadable ? pixels : throw new InvalidOperationException("Texture '" + name + "' is not readable.");

        public void SetPixel(int x, int y, Color color) => Readable()[y * width + x] = color;
        public void SetPixels32(Color32[] colors) => colors.CopyTo(Readable(), 0);
        public Color32[] GetPixels32() => (Color32[])Readable().Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = Readable()[(y + j) * width + x + i];
            return block;
        }

        /// <summary>Copies a region of the active render texture into this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    Readable()[(destY + j) * width + destX + i] = rt.pixels[((int)source.y + j) * rt.width + (int)source.x + i];
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) isReadable = false;
        }
    }

    public class RenderTexture : Object
    {
        internal readonly Color32[] pixels;
        private RenderTexture(int width, int height) { this.width = width; this.height = height; pixels = new Color32[width * height]; }

        public int width { get; }
        public int height { get; }
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            => new RenderTexture(width, height);

        public static void ReleaseTemporary(RenderTexture temp) => Object.DestroyImmediate(temp);
    }

    public static class Graphics
    {
        /// <summary>
        /// Fills dest from the source region that starts at offset and spans scale, both as
        /// fractions of the source, taking the nearest source pixel.
        /// </summary>
        public static void Blit(Texture2D source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    // Always takes the nearest pixel and ignores the source's filterMode and
                    // wrapMode, while Unity's Blit samples on the GPU with the texture's filter
                    // mode.
                    int sx = (int)((offset.x + scale.x * (x + 0.5f) / dest.width) * source.width);
                    int sy = (int)((offset.y + scale.y * (y + 0.5f) / dest.height) * source.height);
                    dest.pixels[y * dest.width + x] = source.pixels[Math.Min(sy, source.height - 1) * source.width + Math.Min(sx, source.width - 1)];
                }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        /// <summary>In pixels from the rect's corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>The pivot is given as a fraction of the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    /// <summary>Every Resources.Load goes through overrideAPI when it is set; the default answers the game's assets.</summary>
    public class ResourcesAPI
    {
        private static readonly ResourcesAPI builtIn = new ResourcesAPI();
        public static ResourcesAPI overrideAPI { get; set; }
        internal static ResourcesAPI ActiveAPI => overrideAPI ?? builtIn;

        protected internal virtual Object Load(string path, Type systemTypeInstance)
        {
            return Resources.assets.TryGetValue(path, out Object asset) && (systemTypeInstance == null || systemTypeInstance.IsInstanceOfType(asset)) ? asset : null;
        }
    }

    public static class Resources
    {
        /// <summary>The assets built into the game, by path.</summary>
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) => ResourcesAPI.ActiveAPI.Load(path, systemTypeInstance);
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    }
}
