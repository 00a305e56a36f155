// A plain stand-in for the Unity engine, not Unity itself: only the members that src/ calls, written
// from those calls, plus Engine, the host's part that runs frames. One screen unit is one world unit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's calls: Step runs one frame, then one physics step; Clear empties the scene and the time.
    /// </summary>
    public static class Engine
    {
        const float Drag = 1f;
        internal static List<GameObject> scene = new();
        internal static List<(MonoBehaviour owner, IEnumerator work, float at)> routines = new();
        static HashSet<(Collider2D, Collider2D)> contacts = new();

        public static void Clear()
        {
            scene.Clear();
            routines.Clear();
            contacts.Clear();
            Time.time = 0;
            Input.touches = new Touch[0];
        }

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (b.gameObject.activeSelf)
                {
                    Call(b, "Update");
                }
            }
            foreach (var r in routines.Where(r => r.at <= Time.time).ToList())
            {
                routines.Remove(r);
                Run(r.owner, r.work);
            }
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.transform.position += (Vector3)(body.velocity * deltaTime);
                body.velocity = body.velocity * Math.Max(0, 1 - Drag * deltaTime);
            }
            Collide();
        }

        /// <summary>
        /// Bounces overlapping bodies as equal masses and sends the Enter messages for contacts that are new.
        /// </summary>
        static void Collide()
        {
            CircleCollider2D[] all = Object.FindObjectsOfType<CircleCollider2D>();
            HashSet<(Collider2D, Collider2D)> now = new();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = 0; j < all.Length; j++)
                {
                    CircleCollider2D a = all[i], b = all[j];
                    Rigidbody2D ra = a.GetComponent<Rigidbody2D>(), rb = b.GetComponent<Rigidbody2D>();
                    Vector2 n = b.transform.position - a.transform.position;
                    float reach = a.radius * a.transform.localScale.x + b.radius * b.transform.localScale.x;
                    if (i == j || ra == null || a.isTrigger || (!b.isTrigger && (rb == null || j < i))
                        || !a.gameObject.activeSelf || !b.gameObject.activeSelf || n.magnitude >= reach)
                    {
                        continue;
                    }
                    now.Add((a, b));
                    bool enter = !contacts.Contains((a, b));
                    if (b.isTrigger)
                    {
                        if (enter)
                        {
                            Send(a.gameObject, "OnTriggerEnter2D", b);
                            Send(b.gameObject, "OnTriggerEnter2D", a);
                        }
                        continue;
                    }
                    n = n * (1 / n.magnitude);
                    Vector2 d = ra.velocity - rb.velocity;
                    float closing = d.x * n.x + d.y * n.y;
                    if (closing > 0)
                    {
                        ra.velocity = ra.velocity - n * closing;
                        rb.velocity = rb.velocity + n * closing;
                    }
                    if (enter)
                    {
                        Send(a.gameObject, "OnCollisionEnter2D", new Collision2D());
                        Send(b.gameObject, "OnCollisionEnter2D", new Collision2D());
                    }
                }
            }
            contacts = now;
        }

        internal static void Run(MonoBehaviour owner, IEnumerator work)
        {
            if (owner.gameObject.activeSelf && work.MoveNext())
            {
                routines.Add((owner, work, Time.time + (work.Current is WaitForSeconds w ? w.seconds : 0)));
            }
        }

        /// <summary>
        /// Sends a message; as in Unity, a script's exception is logged and the frame goes on.
        /// </summary>
        internal static object Call(Component c, string method, params object[] args)
        {
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return null;
            }
        }

        internal static void Send(GameObject g, string method, params object[] args)
        {
            foreach (Component c in g.components.ToArray())
            {
                Call(c, method, args);
            }
        }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Copies the original's components with their field values into a new active object of the scene.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.components = original.components.Select(c => (Component)c.MemberwiseClone()).ToList();
            copy.components.ForEach(c => c.gameObject = copy);
            copy.transform.position = position;
            // Unlike Unity, where a clone keeps the original's active state, every clone here is
            // made active and receives OnEnable, even when its template is inactive.
            copy.SetActive(true);
            return copy;
        }

        public static void Destroy(GameObject obj)
        {
            // Unity destroys the object only after the current frame's updates; here it leaves the
            // scene at once.
            obj.SetActive(false);
            Engine.scene.Remove(obj);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.scene.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().ToArray();

        // Nothing to do: there is one scene a run, so nothing has to outlive a load.
        public static void DontDestroyOnLoad(Object target) { }
    }

    /// <summary>
    /// Made by the host, a GameObject is a template outside the scene until it is set active.
    /// </summary>
    public class GameObject : Object
    {
        internal List<Component> components = new();

        /// <summary>
        /// Unlike Unity, where a new GameObject starts active, this one stays inactive and outside
        /// the scene until SetActive(true).
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public bool activeSelf { get; private set; }

        public Transform transform => GetComponent<Transform>();

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (value == activeSelf)
            {
                return;
            }
            activeSelf = value;
            if (value)
            {
                if (!Engine.scene.Contains(this))
                {
                    Engine.scene.Add(this);
                }
                Engine.Send(this, "OnEnable");
            }
            else
            {
                // Only the coroutines are stopped; Unity would also send OnDisable, which this
                // method never sends.
                Engine.routines.RemoveAll(r => r.owner.gameObject == this);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new(1, 1, 1);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(string methodName) => Engine.Run(this, (IEnumerator)Engine.Call(this, methodName));

        public void Invoke(string methodName, float time) => Engine.Run(this, Delay(methodName, time));

        IEnumerator Delay(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Engine.Call(this, methodName);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);

        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);

        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);

        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward => new(0, 0, 1);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public void Normalize()
        {
            float m = magnitude;
            this = m > 1e-5f ? this * (1 / m) : new Vector3();
        }

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => new();
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => $"RGBA({r:F2}, {g:F2}, {b:F2}, {a:F2})";
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
    }

    public static class Random
    {
        static System.Random random = new();

        /// <summary>
        /// NextDouble never returns 1, so max itself is never returned, whereas Unity's float Range
        /// includes max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime, time;
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        public static Touch[] touches = new Touch[0];

        public static Touch GetTouch(int index) => touches[index];
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Unity returns the first enabled camera tagged MainCamera; this returns the first camera
        /// in the scene, whatever its tag.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();

        /// <summary>
        /// Unity converts screen pixels to world space through the camera; this returns the
        /// position unchanged, so screen and world points match.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    /// <summary>
    /// Keeps the line's ends for the host to draw; colours and widths are not drawn here.
    /// </summary>
    public class LineRenderer : Behaviour
    {
        Vector3[] positions = new Vector3[2];

        /// <summary>
        /// Both setters are empty, whereas Unity applies the colours and widths to the line.
        /// </summary>
        public void SetColors(Color start, Color end) { }

        public void SetWidth(float start, float end) { }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color = new(1, 1, 1);
    }

    public class Material
    {
        public Vector2 mainTextureOffset;
    }

    public class MeshRenderer : Behaviour
    {
        public Material material = new();
    }

    public enum ForceMode2D
    {
        Impulse
    }

    /// <summary>
    /// A body of mass 1: an impulse changes its velocity by the force.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;

        public void AddForce(Vector2 force, ForceMode2D mode) => velocity = velocity + force;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class Collision2D
    {
    }

    /// <summary>
    /// Alive for its duration after it is enabled.
    /// </summary>
    public class ParticleSystem : Component
    {
        public Color startColor;
        public float duration = 1;
        float enabledAt;

        void OnEnable() => enabledAt = Time.time;

        public bool IsAlive(bool withChildren) => Time.time < enabledAt + duration;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>
    /// Plays for its clip's length and writes the clip's name to standard output when it starts.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1, volume = 1;
        float end;

        public bool isPlaying => Time.time < end;

        public void Play()
        {
            end = Time.time + clip.length;
            Console.WriteLine("sound: " + clip.name);
        }

        public void Stop() => end = 0;
    }

    /// <summary>
    /// Keeps its ints in a file in the working folder, one "key=value" a line.
    /// </summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";

        public static int GetInt(string key) => Read().TryGetValue(key, out int value) ? value : 0;

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> all = Read();
            all[key] = value;
            File.WriteAllLines(FileName, all.Select(p => p.Key + "=" + p.Value));
        }

        static Dictionary<string, int> Read() => !File.Exists(FileName) ? new()
            : File.ReadAllLines(FileName).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]));
    }

    public class RequireComponent : Attribute
    {
        /// <summary>
        /// Ignored here; in Unity this attribute makes AddComponent add the named component too.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Writes each event with its data as one line to standard output.
    /// </summary>
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) => Console.WriteLine("analytics: " + customEventName + " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)));
    }
}
