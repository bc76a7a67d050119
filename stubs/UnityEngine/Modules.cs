// Stand-in for the Unity engine's modules that the plug-in imports: audio mixers, UI images,
// video clips, the navigation agent, events and TextMeshPro text. Some namespaces hold a single
// empty type only so that the plug-in's using directives resolve.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        /// <summary>The groups whose name matches the sub-path.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name == subPath).ToArray();
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class GridLayoutGroup : Behaviour
    {
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed;
        public Vector3 destination;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (var listener in listeners.ToList()) listener();
        }
    }
}

namespace UnityEngine.Animations
{
    public class NotKeyableAttribute : System.Attribute
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : System.Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
        public float fontSize;
        public int maxVisibleCharacters = 99999;
        public UnityEngine.Vector4 margin;
    }
}
