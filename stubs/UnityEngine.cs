// Stand-in for the game engine (UnityEngine): objects and components, transforms, maths and colour
// types, meshes, materials, textures, lights, coroutines, Time, and the immediate-mode GUI and
// keyboard. Only the members the mod calls. Rendering is not rebuilt: a mesh or material only holds
// what it is given. Host.Frame runs a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool m_destroyed;

        public virtual string name { get => _name; set => _name = value; }

        // A destroyed object compares equal to null, as in the engine.
        public static implicit operator bool(Object o) => o is not null && !o.m_destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destroy acts at once here, unlike Unity, which destroys the object at the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(Object o) => DestroyImmediate(o);

        public static void DestroyImmediate(Object o)
        {
            if (!o)
            {
                return;
            }
            if (o is GameObject go)
            {
                foreach (var c in go.m_children.ToList())
                {
                    DestroyImmediate(c.gameObject);
                }
                foreach (var c in go.m_components.ToList())
                {
                    DestroyImmediate(c);
                }
                go.transform.SetParent(null, false);
                Host.Objects.Remove(go);
            }
            else if (o is Component c)
            {
                c.gameObject.m_components.Remove(c);
                if (c is MonoBehaviour mb)
                {
                    mb.Message("OnDestroy");
                }
            }
            o.m_destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Host.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.m_components.OfType<T>()).ToArray();

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var go = original.CloneTree(null);
            go.transform.position = position;
            go.transform.rotation = rotation;
            // Awake goes here to every MonoBehaviour in the copy, inactive ones included, unlike
            // Unity, which wakes only those on active objects.
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                mb.Message("Awake");
            }
            return go;
        }
    }

    public enum PrimitiveType { Sphere }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new();
        internal readonly List<Transform> m_children = new();
        internal bool m_active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            m_components.Add(transform);
            Host.Objects.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }

        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// SetActive only flips the flag here and sends no messages, unlike Unity, which wakes
        /// components not yet awake and sends OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => m_active = value;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // The sphere's mesh is empty here, while Unity's primitive carries real sphere
            // geometry.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            go.AddComponent<SphereCollider>();
            return go;
        }

        // A new component wakes at once on an active object.
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            m_components.Add(c);
            // A component added to an inactive object is never woken here, even after activation,
            // unlike Unity, which wakes it when the object becomes active.
            if (c is MonoBehaviour mb && activeInHierarchy)
            {
                mb.Message("Awake");
            }
            return c;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

        /// <summary>
        /// includeInactive is ignored, so inactive children are always searched here, while Unity
        /// skips them unless it is true.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var all = new List<T>(GetComponents<T>());
            foreach (var child in m_children)
            {
                all.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }
            return all.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T GetComponentInParent<T>() =>
            GetComponent<T>() ?? (transform.parent != null ? transform.parent.gameObject.GetComponentInParent<T>() : default);

        internal GameObject CloneTree(Transform parent)
        {
            var go = new GameObject(name) { layer = layer };
            go.transform.SetParent(parent, false);
            go.transform.localPosition = transform.localPosition;
            go.transform.localRotation = transform.localRotation;
            go.transform.localScale = transform.localScale;
            foreach (var c in m_components.Where(c => c is not Transform))
            {
                go.m_components.Add(c.CloneFor(go));
            }
            foreach (var child in m_children)
            {
                child.gameObject.CloneTree(go.transform);
            }
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal Component CloneFor(GameObject go)
        {
            // MemberwiseClone copies every field, private ones too, and the copy shares lists and
            // arrays with the original. Unity's Instantiate copies serialized fields only and
            // gives collections their own copies.
            var c = (Component)MemberwiseClone();
            c.gameObject = go;
            return c;
        }
    }

    public class Behaviour : Component
    {
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal int m_frame;
        internal float m_waitUntil;
        internal bool m_done;

        // Runs the routine to its next yield, unless it still waits or its owner is gone.
        internal void Step()
        {
            if (m_done || Time.time < m_waitUntil)
            {
                return;
            }
            if (!m_owner || !m_routine.MoveNext())
            {
                m_done = true;
                return;
            }
            if (m_routine.Current is WaitForSeconds w)
            {
                m_waitUntil = Time.time + w.m_seconds;
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds) => m_seconds = seconds;
    }

    public class MonoBehaviour : Behaviour
    {
        // A coroutine runs at once to its first yield, then once a frame.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { m_owner = this, m_routine = routine, m_frame = Host.FrameCount };
            Host.Coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine c) => c.m_done = true;

        // Calls an engine message such as Awake or Update where the class declares it.
        internal void Message(string name)
        {
            for (var t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m != null)
                {
                    m.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parent != null ? parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = parent != null ? parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parent != null ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent != null ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + localRotation * new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            return parent != null ? parent.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = Quaternion.Inverse(localRotation) * ((parent != null ? parent.InverseTransformPoint(p) : p) - localPosition);
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var (pos, rot) = (position, rotation);
            parent?.gameObject.m_children.Remove(this);
            parent = p;
            p?.gameObject.m_children.Add(this);
            if (worldPositionStays)
            {
                (position, rotation) = (pos, rot);
            }
        }

        /// <summary>
        /// Find matches only a direct child's exact name here, while Unity also accepts a
        /// slash-separated path to deeper children.
        /// </summary>
        public Transform Find(string n) => gameObject.m_children.FirstOrDefault(c => c.name == n);

        public IEnumerator GetEnumerator() => gameObject.m_children.ToList().GetEnumerator();
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) => (this.x, this.y) = (x, y);

        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 up => new(0f, 1f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, float f) => new(a.x / f, a.y / f, a.z / f);

        public static float Distance(Vector3 a, Vector3 b)
        {
            var d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

        public static Quaternion identity => new(0f, 0f, 0f, 1f);

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        // Rotates v: q v q⁻¹.
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static Color white => new(1f, 1f, 1f);

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public static Color operator *(Color c, float f) => new(c.r * f, c.g * f, c.b * f, c.a * f);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);

        public Vector2 center => new(x + width / 2f, y + height / 2f);

        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp01(float f) => Math.Clamp(f, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            return Lerp(from, to, t * t * (3f - 2f * t));
        }

        // Gradient noise on the integer lattice, faded between corners; about 0 to 1.
        public static float PerlinNoise(float x, float y)
        {
            int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
            float fx = x - xi, fy = y - yi;
            float Grad(int i, int j, float dx, float dy)
            {
                var h = (uint)(i * 374761393 + j * 668265263);
                h = (h ^ (h >> 13)) * 1274126177;
                var a = (h & 1023) / 1024f * 2f * PI;
                return Cos(a) * dx + Sin(a) * dy;
            }
            float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
            float u = Fade(fx), v = Fade(fy);
            var bottom = Lerp(Grad(xi, yi, fx, fy), Grad(xi + 1, yi, fx - 1f, fy), u);
            var top = Lerp(Grad(xi, yi + 1, fx, fy - 1f), Grad(xi + 1, yi + 1, fx - 1f, fy - 1f), u);
            return Clamp01(0.5f + Lerp(bottom, top, v) * 0.7f);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only Default and piece have names here, so Unity's built-in layers such as UI or Water
        /// give -1 from NameToLayer.
        /// </summary>
        private static readonly string[] Names = { "Default", "", "", "", "", "", "", "", "", "", "piece" };

        public static int NameToLayer(string name) => Array.IndexOf(Names, name);
        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
    }

    public class SphereCollider : Collider
    {
    }

    public class Shader : Object
    {
        public bool isSupported => true;

        /// <summary>
        /// Find always returns a new shader and never null, and isSupported is always true; Unity
        /// returns null for an unknown name.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Clamp }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        /// <summary>
        /// The format and mip-chain arguments are ignored here.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>
        /// Each read makes a new 4×4 texture here, while Unity hands back one shared built-in
        /// texture.
        /// </summary>
        public static Texture2D whiteTexture
        {
            get
            {
                var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                t.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
                return t;
            }
        }

        public void SetPixels(Color[] pixels) => _pixels = (Color[])pixels.Clone();

        public void Apply()
        {
        }

        // Samples between the four nearest pixel centres, clamped at the edges; row 0 is v = 0.
        public Color GetPixelBilinear(float u, float v)
        {
            float px = u * width - 0.5f, py = v * height - 0.5f;
            int x0 = (int)Math.Floor(px), y0 = (int)Math.Floor(py);
            float tx = px - x0, ty = py - y0;
            Color At(int x, int y) => _pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
            return Color.Lerp(Color.Lerp(At(x0, y0), At(x0 + 1, y0), tx), Color.Lerp(At(x0, y0 + 1), At(x0 + 1, y0 + 1), tx), ty);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect };
    }

    public class Material : Object
    {
        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            (shader, color, mainTexture, renderQueue, name) = (source.shader, source.color, source.mainTexture, source.renderQueue, source.name);
        }

        public Shader shader { get; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
        public Color[] colors { get; set; }

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetUVs(int channel, List<Vector2> v) => uv = v.ToArray();
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();

        /// <summary>
        /// Normals, tangents and bounds are never computed here, unlike Unity. SetUVs also ignores
        /// its channel, and SetTriangles ignores its submesh.
        /// </summary>
        public void RecalculateNormals()
        {
        }

        public void RecalculateTangents()
        {
        }

        public void RecalculateBounds()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        private bool _instanced;

        public Material sharedMaterial { get; set; }

        // The first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!_instanced && sharedMaterial != null)
                {
                    (sharedMaterial, _instanced) = (new Material(sharedMaterial), true);
                }
                return sharedMaterial;
            }
            set => (sharedMaterial, _instanced) = (value, true);
        }

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Keyframe
    {
        public Keyframe(float time, float value) => (this.time, this.value) = (time, value);

        public float time { get; }
        public float value { get; }
    }

    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public Keyframe[] keys { get; }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time) => (this.color, this.time) = (color, time);
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;

        public GradientAlphaKey(float alpha, float time) => (this.alpha, this.time) = (alpha, time);
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; }
        public GradientAlphaKey[] alphaKeys { get; private set; }

        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) => (colorKeys, alphaKeys) = (c, a);
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _points = new Vector3[0];

        public bool useWorldSpace { get; set; }
        public int numCapVertices { get; set; }
        public AnimationCurve widthCurve { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public Gradient colorGradient { get; set; }

        public int positionCount
        {
            get => _points.Length;
            set => Array.Resize(ref _points, value);
        }

        public void SetPosition(int i, Vector3 p) => _points[i] = p;
    }

    public enum LightType { Point }

    public enum LightShadows { None }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; }
        public float range { get; set; }
        public float intensity { get; set; }
        public LightShadows shadows { get; set; }
    }

    public enum KeyCode { None, Escape }

    // The keyboard and mouse: a key pressed or a click made for the next frame counts in that frame.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Pressed = new(), Down = new();
        internal static Vector2? PendingClick, Click;

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        public static void Press(KeyCode key) => Pressed.Add(key);

        public static void ClickAt(Vector2 position) => PendingClick = position;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed here, unlike Unity, which reports the real resolution.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    // The immediate-mode GUI: each control is written into Drawn, the list of what the last frame
    // showed, and a toggle under the frame's click flips.
    public static class GUI
    {
        public static readonly List<(Rect rect, string text)> Drawn = new();

        public static void Box(Rect rect, string text) => Drawn.Add((rect, text));

        public static void Label(Rect rect, string text) => Drawn.Add((rect, text));

        public static bool Toggle(Rect rect, bool value, string text)
        {
            Drawn.Add((rect, (value ? "[x] " : "[ ] ") + text));
            if (Input.Click is Vector2 p && rect.Contains(p))
            {
                Input.Click = null;
                return !value;
            }
            return value;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
