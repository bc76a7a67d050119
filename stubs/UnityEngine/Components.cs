// Stand-in for the Unity engine's built-in components and assets: audio, animation, rendering,
// colliders and simple geometric physics. Audio sources and animators remember what was played or set.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Every clip handed to PlayOneShot, in order.</summary>
        public readonly List<AudioClip> playedOneShots = new List<AudioClip>();

        public AudioClip clip;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => playedOneShots.Add(clip);
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        /// <summary>Every trigger set, in order, by hash.</summary>
        public readonly List<int> triggers = new List<int>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetBool(int id, bool value) => bools[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public bool GetBool(int id) => bools.TryGetValue(id, out var value) && value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public void SetTrigger(int id) => triggers.Add(id);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];

        public Material[] materials
        {
            get => sharedMaterials.ToArray();
            set => sharedMaterials = value.ToArray();
        }

        public void SetMaterials(List<Material> list) => sharedMaterials = list.ToArray();
        public void SetSharedMaterials(List<Material> list) => sharedMaterials = list.ToArray();
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }
    }

    /// <summary>A sphere of the given radius around its object's position.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public float radius = 0.5f;
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        static IEnumerable<Collider> ActiveColliders() =>
            Object.live.OfType<Collider>().Where(c => c.enabled && Object.InScene(c));

        /// <summary>The nearest enabled collider that the unbounded ray passes through.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = default;
            var dir = direction.normalized;
            var best = float.MaxValue;
            foreach (var collider in ActiveColliders())
            {
                var along = Vector3.Dot(collider.transform.position - origin, dir);
                if (along < 0f || along >= best) continue;
                if (Vector3.Distance(origin + dir * along, collider.transform.position) > collider.radius) continue;
                best = along;
                hitInfo = new RaycastHit { collider = collider, point = origin + dir * along, distance = along };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Fills results with the colliders on the mask's layers that touch the sphere.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var count = 0;
            foreach (var collider in ActiveColliders())
            {
                if (count == results.Length) break;
                if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                if (Vector3.Distance(position, collider.transform.position) > radius + collider.radius) continue;
                results[count++] = collider;
            }
            return count;
        }
    }
}
