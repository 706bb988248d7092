// A plain stand-in for the game engine's scripting API (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement),
// which cannot be had here: only the members that src/ and the example call, and the engine's host loop
// (Engine.Frame). No physics, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // A copy of a prefab with copies of its components, put into the scene and woken at once.
        public static GameObject Instantiate(GameObject original)
        {
            // MemberwiseClone is shallow, so a field pointing at another component of the prefab
            // still points at the prefab's one, unlike Unity, which remaps such references to the
            // clone's.
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            copy.components.Clear();
            copy.components.AddRange(original.components.Select(component => component.Clone(copy)));
            Engine.Awake(copy);
            return copy;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        internal readonly List<Component> components = new List<Component>();
        internal bool awoken;

        // A prefab is kept out of the scene.
        public GameObject(string name, bool prefab = false)
        {
            this.name = name;
            AddComponent<Transform>();
            if (!prefab) Engine.scene.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value && !awoken && Engine.scene.Contains(this)) Engine.Awake(this);
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList()) Engine.Call(behaviour, methodName, value);
        }

        public static GameObject Find(string name) => Engine.scene.FirstOrDefault(o => o.activeSelf && o.name == name);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.scene.Where(o => o.activeSelf && o.tag == tag).ToArray();
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component Clone(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    // The host loop: messages are called by name, as the engine does.
    public static class Engine
    {
        public static readonly List<GameObject> scene = new List<GameObject>();

        internal static void Call(MonoBehaviour behaviour, string message, params object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            behaviour.GetType().GetMethod(message, flags)?.Invoke(behaviour, args);
        }

        internal static void Awake(GameObject gameObject)
        {
            gameObject.awoken = true;
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList()) Call(behaviour, "Awake");
        }

        public static void Frame()
        {
            var behaviours = scene.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var message in new[] { "Update", "LateUpdate" })
                foreach (var behaviour in behaviours.Where(b => b.gameObject.activeSelf)) Call(behaviour, message);
            Mirror.NetworkClient.NetworkLateUpdate();
            Input.pressed.Clear();
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 eulerAngles;
        float angle => eulerAngles.z * MathF.PI / 180;
        public Vector3 up => new Vector3(-MathF.Sin(angle), MathF.Cos(angle), 0);
        public Vector3 right => new Vector3(MathF.Cos(angle), MathF.Sin(angle), 0);
    }

    public class Camera : Component
    {
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        /// <summary>
        /// AddForce changes velocity whatever the body type, unlike Unity, where a kinematic body
        /// ignores forces.
        /// </summary>
        public RigidbodyType2D bodyType;

        // The engine's fixed step of 0.02 s on a body of mass 1.
        public void AddForce(Vector2 force) => velocity += force * 0.02f;
    }

    public class Collider2D : Component { }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public Collider2D collider;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        // There are no colliders to hit.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => default;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = true;
    }

    public class Animator : Component
    {
        public readonly List<string> triggers = new List<string>();
        /// <summary>
        /// Every trigger name is kept in order and never consumed, unlike Unity, where a trigger is
        /// a parameter reset once a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        // The keys that the host pressed for this frame.
        public static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    public static class Time
    {
        public static float timeScale = 1;
        /// <summary>
        /// A fixed 0.02 s step times the scale, unlike Unity, where deltaTime is the measured frame
        /// time.
        /// </summary>
        public static float deltaTime => 0.02f * timeScale;
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 down => new Vector2(0, -1);
        public float magnitude => MathF.Sqrt(x * x + y * y);

        public void Normalize() => this = magnitude > 1e-5f ? this * (1 / magnitude) : zero;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, Action> builds = new Dictionary<int, Action>();
        static Scene active;

        // The example registers how each scene is built.
        public static void Register(int buildIndex, Action build) => builds[buildIndex] = build;

        public static Scene GetActiveScene() => active;

        // The old scene's objects are destroyed; the new scene's active objects are woken.
        public static void LoadScene(int sceneBuildIndex)
        {
            // The scene is swapped at once, inside this call, unlike Unity, where LoadScene
            // completes in the next frame.
            Engine.scene.Clear();
            active.buildIndex = sceneBuildIndex;
            builds[sceneBuildIndex]();
            foreach (var gameObject in Engine.scene.Where(o => o.activeSelf).ToList()) Engine.Awake(gameObject);
        }
    }
}
