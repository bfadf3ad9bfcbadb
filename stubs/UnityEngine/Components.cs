// Stand-in for the Unity engine: the built-in components (camera, light, renderer, audio,
// animator, canvas) and the plain physics that moves bodies and sends trigger and collision
// messages. Nothing is drawn or heard; the audio source writes what it plays to the log.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Matrix4x4 projectionMatrix = Matrix4x4.Perspective(60f, 16f / 9f, 0.3f, 1000f);

        public void ResetProjectionMatrix()
        {
            projectionMatrix = Matrix4x4.Perspective(60f, 16f / 9f, 0.3f, 1000f);
        }

        public void ResetWorldToCameraMatrix()
        {
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    /// <summary>
    /// Reading material gives this renderer its own copy of a shared material the first time,
    /// as in the engine.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField]
        Material assigned;
        bool own;

        public Material material
        {
            get
            {
                if (!own && assigned != null)
                {
                    assigned = new Material(assigned);
                    own = true;
                }
                return assigned;
            }
            set
            {
                assigned = value;
                own = true;
            }
        }
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }

    /// <summary>
    /// Plays from Play until the clip's length has passed, or for ever while it loops.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool bypassEffects;
        public bool bypassListenerEffects;
        public bool bypassReverbZones;
        bool playing;
        double startedAt;

        public bool isPlaying
        {
            get { return playing && clip != null && (loop || Engine.clock - startedAt < clip.length); }
        }

        public void Play()
        {
            playing = true;
            startedAt = Engine.clock;
            Debug.Log("Audio: playing " + (clip != null ? clip.name : "nothing") + (loop ? " (loop)" : string.Empty));
        }

        public void Stop()
        {
            playing = false;
        }

        public void Pause()
        {
            // This is the same as Stop here, so the next Play starts from the beginning, unlike
            // Unity, where Pause keeps the position for UnPause.
            playing = false;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, int> parameters = new Dictionary<int, int>();

        public static int StringToHash(string name)
        {
            int hash = unchecked((int)2166136261);
            foreach (char c in name)
            {
                hash = unchecked((hash ^ c) * 16777619);
            }
            return hash;
        }

        public void SetInteger(string name, int value)
        {
            parameters[StringToHash(name)] = value;
        }

        public int GetInteger(string name)
        {
            int value;
            return parameters.TryGetValue(StringToHash(name), out value) ? value : 0;
        }

        public void SetTrigger(int id)
        {
            // The trigger stays set here until it is overwritten, unlike Unity, where a transition
            // that uses it resets it.
            parameters[id] = 1;
        }

        public bool GetBool(int id)
        {
            int value;
            return parameters.TryGetValue(id, out value) && value != 0;
        }
    }

    public enum ForceMode
    {
        Impulse,
        VelocityChange
    }

    /// <summary>
    /// Each fixed step moves a body that is not kinematic by its velocities; the spin is capped
    /// at 7 radians a second, as the engine's default is.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool isKinematic;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += mode == ForceMode.VelocityChange ? force : force / mass;
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            // An impulse torque is divided by the mass here, while Unity divides it by the body's
            // inertia tensor.
            angularVelocity += mode == ForceMode.VelocityChange ? torque : torque / mass;
            if (angularVelocity.magnitude > 7f)
            {
                angularVelocity = angularVelocity.normalized * 7f;
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    /// <summary>
    /// A box around the object's position turned into a world axis-aligned box.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal void Bounds(out Vector3 min, out Vector3 max)
        {
            Transform t = transform;
            // No scale is applied here, unlike Unity, where the box grows with the transform's
            // scale.
            Vector3 middle = t.position + t.rotation * center;
            Vector3 r = t.right * size.x * 0.5f;
            Vector3 u = t.up * size.y * 0.5f;
            Vector3 f = t.forward * size.z * 0.5f;
            Vector3 extent = new Vector3(Math.Abs(r.x) + Math.Abs(u.x) + Math.Abs(f.x),
                Math.Abs(r.y) + Math.Abs(u.y) + Math.Abs(f.y), Math.Abs(r.z) + Math.Abs(u.z) + Math.Abs(f.z));
            min = middle - extent;
            max = middle + extent;
        }
    }

    public class Collision
    {
        internal Collision(Collider other)
        {
            collider = other;
        }

        public Collider collider { get; private set; }

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }
    }

    /// <summary>
    /// After each fixed step, every pair of enabled colliders of which one belongs to a body is
    /// tested for overlap; a new overlap sends the Enter messages to both objects' scripts, an
    /// ended one the Exit messages.
    /// </summary>
    internal static class Physics
    {
        internal static readonly HashSet<KeyValuePair<BoxCollider, BoxCollider>> contacts = new HashSet<KeyValuePair<BoxCollider, BoxCollider>>();

        internal static void Simulate(float step)
        {
            List<BoxCollider> colliders = new List<BoxCollider>();
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy || go.doomed)
                {
                    continue;
                }
                Rigidbody body = go.GetComponent<Rigidbody>();
                if (body != null && !body.isKinematic)
                {
                    // No gravity acts here, unlike Unity, where a body that is not kinematic falls
                    // by default.
                    go.transform.position += body.velocity * step;
                    Vector3 spin = body.angularVelocity * (step * 180f / (float)Math.PI);
                    go.transform.rotation = Quaternion.Euler(spin) * go.transform.rotation;
                }
                BoxCollider box = go.GetComponent<BoxCollider>();
                if (box != null && box.enabled)
                {
                    colliders.Add(box);
                }
            }

            HashSet<KeyValuePair<BoxCollider, BoxCollider>> touching = new HashSet<KeyValuePair<BoxCollider, BoxCollider>>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    BoxCollider a = colliders[i];
                    BoxCollider b = colliders[j];
                    Rigidbody bodyA = Body(a);
                    Rigidbody bodyB = Body(b);
                    if ((bodyA == null && bodyB == null) || bodyA == bodyB || !Overlap(a, b))
                    {
                        continue;
                    }
                    KeyValuePair<BoxCollider, BoxCollider> pair = new KeyValuePair<BoxCollider, BoxCollider>(a, b);
                    touching.Add(pair);
                    if (!contacts.Contains(pair))
                    {
                        Notify(a, b, "Enter");
                    }
                }
            }
            foreach (KeyValuePair<BoxCollider, BoxCollider> pair in contacts)
            {
                if (!touching.Contains(pair) && colliders.Contains(pair.Key) && colliders.Contains(pair.Value))
                {
                    Notify(pair.Key, pair.Value, "Exit");
                }
            }
            contacts.Clear();
            contacts.UnionWith(touching);
        }

        static Rigidbody Body(Collider c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                if (body != null)
                {
                    return body;
                }
            }
            return null;
        }

        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            Vector3 minA, maxA, minB, maxB;
            a.Bounds(out minA, out maxA);
            b.Bounds(out minB, out maxB);
            return minA.x < maxB.x && minB.x < maxA.x && minA.y < maxB.y && minB.y < maxA.y && minA.z < maxB.z && minB.z < maxA.z;
        }

        static void Notify(BoxCollider a, BoxCollider b, string phase)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            Send(a, b, trigger, phase);
            Send(b, a, trigger, phase);
        }

        static void Send(Collider to, Collider other, bool trigger, string phase)
        {
            foreach (Component c in to.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    if (trigger)
                    {
                        Engine.Send(c, "OnTrigger" + phase, other);
                    }
                    else
                    {
                        Engine.Send(c, "OnCollision" + phase, new Collision(other));
                    }
                }
            }
        }
    }
}
