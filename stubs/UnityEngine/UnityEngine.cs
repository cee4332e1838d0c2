// A plain stand-in for the Unity engine, which can't be had here: only the members that src/ uses.
// The engine's part (the example, the tests) fills Resources.Assets and sets Application.isPlaying.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class Component : Object
    {
    }

    public class MonoBehaviour : Component
    {
    }

    public static class Resources
    {
        /// <summary>
        /// The assets under Resources folders, by path.
        /// </summary>
        public static readonly Dictionary<string, List<Object>> Assets = new Dictionary<string, List<Object>>();

        public static T Load<T>(string path) where T : Object
        {
            return LoadAll<T>(path).FirstOrDefault();
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Assets.TryGetValue(path, out var assets) ? assets.OfType<T>().ToArray() : new T[0];
        }
    }

    public static class Application
    {
        public static bool isPlaying { get; set; } = true;
    }

    public enum RuntimeInitializeLoadType
    {
        SubsystemRegistration,
    }

    public class SerializeField : System.Attribute
    {
    }

    public class TooltipAttribute : System.Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class DefaultExecutionOrder : System.Attribute
    {
        public DefaultExecutionOrder(int order)
        {
        }
    }

    public class RuntimeInitializeOnLoadMethodAttribute : System.Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
        }
    }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : System.Attribute
    {
    }
}
