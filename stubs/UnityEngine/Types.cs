// Stands in for Unity's engine: values and components that only hold state, with the members that
// the game's scripts, the example and the tests call. Not Unity's code: no physics simulation,
// rendering or sound output; contacts and triggers are delivered by the host through SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 up => new Vector2(0f, 1f);
        public static Vector2 down => new Vector2(0f, -1f);
        public static Vector2 right => new Vector2(1f, 0f);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);

        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f);
        public static Vector3 down => new Vector3(0f, -1f);
        public static Vector3 right => new Vector3(1f, 0f);
        public static Vector3 zero => new Vector3(0f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        /// <summary>
        /// NextDouble stays below 1, so this never returns 1 and the float Range never returns max,
        /// unlike Unity, whose Random.value includes 1.
        /// </summary>
        public static float value => (float)generator.NextDouble();

        /// <summary>
        /// Between min and max, which may come in either order.
        /// </summary>
        public static float Range(float min, float max) => min + value * (max - min);

        /// <summary>
        /// From min up to max, max excluded.
        /// </summary>
        public static int Range(int min, int max) => generator.Next(min, max);
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Color GetColor(string property) => colors[property];

        public void SetColor(string property, Color color)
        {
            colors[property] = color;
        }
    }

    public class Renderer : Behaviour
    {
        public Material material;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class TrailRenderer : Renderer
    {
        public AnimationCurve widthCurve = new AnimationCurve();
        public float time;
    }

    public struct Keyframe
    {
        public float time;
        public float value;
    }

    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public void AddKey(float time, float value)
        {
            // Always adds the key, even at a time that already has one, and returns nothing;
            // Unity's AddKey returns the new key's index and gives -1 without adding when a key
            // already sits at that time.
            keys = keys.Append(new Keyframe { time = time, value = value }).OrderBy(k => k.time).ToArray();
        }
    }

    public class ParticleSystem : Component
    {
        private float size = 1f;

        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        /// <summary>
        /// Writes through to its particle system, as Unity's module does.
        /// </summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            public MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float startSize
            {
                get { return system.size; }
                set { system.size = value; }
            }
        }
    }

    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezeAll = 7
    }

    /// <summary>
    /// Holds the body's state; nothing moves it but the scripts and the host.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float drag;
        public RigidbodyConstraints2D constraints;
    }

    public class Collider2D : Behaviour
    {
    }

    public class Collision2D
    {
        public readonly GameObject gameObject;

        public Collision2D(GameObject other)
        {
            gameObject = other;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>
        /// Gives the first Camera in the scene, whatever its tag, unlike Unity, which returns the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
    }

    /// <summary>
    /// The sound device's stand-in: it keeps what it played, so a run can read it.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public readonly List<AudioClip> played = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip)
        {
            played.Add(clip);
        }
    }
}
