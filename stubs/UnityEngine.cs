/*
 * Stands in for the Unity engine: objects with components, whose Awake, Update and OnDestroy are
 * called by name as the engine does, and the clock and random numbers the plugin reads.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Here Destroy only calls OnDestroy at once and keeps the object and its components, while
        /// Unity removes the object after the current frame.
        /// </summary>
        public static void Destroy(Object obj) => (obj as GameObject)?.SendMessage("OnDestroy");
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public Transform transform = new Transform();

        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public void SendMessage(string methodName)
        {
            foreach (Component c in _components.ToArray()) Call(c, methodName);
        }

        private static void Call(Component c, string methodName) =>
            c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform
    {
        public Vector3 position;
    }

    public struct Vector3 { }

    public static class Time
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();

        public static float unscaledTime => (float)s_clock.Elapsed.TotalSeconds;
    }

    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();

        public static int Range(int min, int max) => s_random.Next(min, max);
    }
}
