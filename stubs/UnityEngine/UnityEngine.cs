// Stand-in for the Unity engine (UnityEngine.dll), the members the telemetry mod and its example host
// call: game objects holding components in a list of live objects; GUI drawing is not rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static readonly List<Object> live = new List<Object>();

        protected Object() { lock (live) live.Add(this); }

        public static void DontDestroyOnLoad(Object target) { }

        public static void Destroy(Object obj)
        {
            lock (live) live.Remove(obj);
            (obj as GameObject)?.components.ForEach(Destroy);
        }

        public static T[] FindObjectsOfType<T>() where T : Object { lock (live) return live.OfType<T>().ToArray(); }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }
    }

    public class Component : Object { }

    public class MonoBehaviour : Component { }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) { }
    }
}
