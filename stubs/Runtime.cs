// Stand-in for the Unity engine's services and built-in components: input, time, screen,
// application, resources, camera and physics picking, and the renderers, GUI, animator and audio,
// which only hold values (nothing is drawn or heard). Only the members that the game's scripts and
// the player call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape, Space, A, D, S, W, UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, LeftControl
    }

    /// <summary>Keyboard and mouse state, set by the player.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly bool[] buttonHeld = new bool[3], buttonDown = new bool[3];
        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetMouseButton(int button) { return buttonHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return buttonDown[button]; }

        /// <summary>"Horizontal" and "Vertical" from the arrow keys and WASD, "Fire1" from LeftControl or mouse button 0.</summary>
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
                case "Fire1": return GetKey(KeyCode.LeftControl) || buttonHeld[0] ? 1 : 0;
            }
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }

        /// <summary>
        /// Returns the raw value unchanged, with no smoothing, unlike Unity's GetAxis, which eases
        /// towards the raw value over several frames.
        /// </summary>
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

        static float Axis(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1 : 0; }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed) held.Remove(key);
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            buttonDown[button] = pressed && !buttonHeld[button];
            buttonHeld[button] = pressed;
        }

        internal static void EndFrame()
        {
            down.Clear();
            Array.Clear(buttonDown, 0, 3);
        }

        internal static void Clear()
        {
            held.Clear();
            EndFrame();
            Array.Clear(buttonHeld, 0, 3);
            mousePosition = Vector3.zero;
        }
    }

    public static class Time
    {
        /// <summary>The frame step, set by the player.</summary>
        public static float deltaTime = 1 / 60f;
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float time;
    }

    public static class Screen
    {
        public static int width = 1280, height = 720;
    }

    public enum RuntimePlatform { OSXPlayer, IPhonePlayer, LinuxPlayer }

    public static class Application
    {
        public static int targetFrameRate;
        /// <summary>
        /// Always LinuxPlayer, whatever the machine. Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        /// <summary>PERSISTENT_DATA_PATH, else a folder under the user's home; created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "unity3d", "game");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName; }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        /// <summary>
        /// Writes to standard output exactly like Log, with no mark that it is a warning.
        /// </summary>
        public static void LogWarning(object message) { Console.WriteLine(message); }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        /// <summary>Registers a prefab under a path, as the player does.</summary>
        public static void Register(string path, Object asset) { registered[path] = asset; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        /// <summary><paramref name="path"/>.txt under the Resources folder as a TextAsset, or a registered prefab; else null.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (registered.TryGetValue(path, out Object asset) && systemTypeInstance.IsInstanceOfType(asset)) return asset;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (File.Exists(file) && systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllText(file));
            return null;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        /// <summary>
        /// Fixed when the camera is created, and later changes to Screen.width or Screen.height
        /// apply only after ResetAspect. Unity's camera follows the screen's proportions until
        /// aspect is set by hand.
        /// </summary>
        float aspect = (float)Screen.width / Screen.height;

        /// <summary>The enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return Engine.objects.Where(o => !o.destroyed && o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c && c.isActiveAndEnabled); }
        }

        public void ResetAspect() { aspect = (float)Screen.width / Screen.height; }

        /// <summary>Perspective: z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * ViewDirection(position) * position.z;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(transform.position, transform.rotation * ViewDirection(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector3((v.x / (v.z * h * aspect) + 1) / 2 * Screen.width, (v.y / (v.z * h) + 1) / 2 * Screen.height, v.z);
        }

        Vector3 ViewDirection(Vector3 position)
        {
            float h = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector3((2 * position.x / Screen.width - 1) * h * aspect, (2 * position.y / Screen.height - 1) * h, 1);
        }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class LayerMask
    {
        static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        /// <summary>A name not yet known takes the next user layer.</summary>
        public static int NameToLayer(string layerName)
        {
            // Never gives -1. An unknown name is appended and gets the next index, starting at 8,
            // while Unity returns -1 for a layer that is not defined.
            if (!layers.Contains(layerName)) layers.Add(layerName);
            return layers.IndexOf(layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
        }
    }

    public static class Physics
    {
        /// <summary>Against the boxes of active BoxColliders on the mask's layers; the nearest hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            hitInfo.distance = float.MaxValue;
            foreach (GameObject go in Engine.objects.Where(o => !o.destroyed && o.activeInHierarchy && (layerMask & 1 << o.layer) != 0))
            {
                foreach (BoxCollider box in go.components.OfType<BoxCollider>())
                {
                    Vector3 scale = go.transform.lossyScale;
                    if (scale.x == 0 || scale.y == 0 || scale.z == 0) continue;
                    Vector3 o = go.transform.InverseTransformPoint(ray.origin) - box.center;
                    Vector3 d = go.transform.InverseTransformVector(ray.direction);
                    // Because near starts at 0, a ray whose origin lies inside a box hits it at
                    // distance 0. Unity's Raycast does not detect colliders that contain the ray's
                    // origin.
                    float near = 0, far = maxDistance;
                    if (Slab(o.x, d.x, box.size.x / 2, ref near, ref far) && Slab(o.y, d.y, box.size.y / 2, ref near, ref far)
                        && Slab(o.z, d.z, box.size.z / 2, ref near, ref far) && near < hitInfo.distance)
                    {
                        hitInfo.collider = box;
                        hitInfo.distance = near;
                    }
                }
            }
            return hitInfo.collider != null;
        }

        static bool Slab(float origin, float dir, float half, ref float near, ref float far)
        {
            if (Math.Abs(dir) < 1e-9f) return Math.Abs(origin) <= half;
            float t1 = (-half - origin) / dir, t2 = (half - origin) / dir;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : Color.white; }
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public Vector4 GetVector(string name) { return vectors.TryGetValue(name, out Vector4 v) ? v : default(Vector4); }
        public Vector2 GetTextureOffset(string name) { return new Vector2(0, 0); }
    }

    public class MeshRenderer : Component
    {
        Material _material;
        /// <summary>This renderer's own material.</summary>
        public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;
        /// <summary>Nothing is drawn, so there is no shading to update.</summary>
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        float _alpha = 1;
        public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
    }

    /// <summary>Nothing is drawn, so no pixels are kept.</summary>
    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public enum TextAnchor { UpperRight }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUIContent
    {
        public static GUIContent none { get { return new GUIContent(); } }
    }

    /// <summary>Keeps the frame's texts for the player.</summary>
    public static class GUI
    {
        internal static readonly List<string> texts = new List<string>();
        public static IReadOnlyList<string> frameTexts { get { return texts; } }
        public static void Label(Rect position, string text, GUIStyle style) { texts.Add(text); }
        public static void Box(Rect position, string text) { texts.Add(text); }
        /// <summary>The scripts pass only GUIContent.none: a box with no text.</summary>
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
    }

    /// <summary>Plays no clips: a trigger is printed and handed to <see cref="triggered"/>.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public Action<string> triggered;

        public void SetTrigger(string name)
        {
            CheckAlive();
            Console.WriteLine(gameObject.name + ": " + name);
            triggered?.Invoke(name);
        }

        public void SetBool(string name, bool value) { bools[name] = value; }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>Plays silently: isPlaying until the clip's length has passed.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float endTime = -1;
        public bool isPlaying { get { return clip != null && Time.time < endTime; } }
        public void Play() { endTime = Time.time + (clip != null ? clip.length : 0); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
