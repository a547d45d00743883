// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, MonoBehaviour,
// ScriptableObject): just what the mod and its host call, so the mod's code runs without Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;

        public virtual string name { get; set; }

        /// False for null or destroyed, as in Unity.
        public static implicit operator bool(Object obj) => obj is object && !obj._destroyed;

        /// A copy of the object; a GameObject is copied with a copy of each of its components.
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject gameObject)
            {
                GameObject copy = new GameObject(gameObject.name);
                foreach (Component component in gameObject.Components)
                {
                    Component clone = (Component)component.MemberwiseClone();
                    clone.gameObject = copy;
                    copy.Components.Add(clone);
                }
                return (T)(Object)copy;
            }
            return (T)original.MemberwiseClone();
        }

        /// Marks the object destroyed and calls OnDestroy on it, or on each component of a GameObject.
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            obj._destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.Components.ForEach(Destroy);
            }
            else
            {
                Invoke(obj, "OnDestroy");
            }
        }

        internal static void Invoke(Object obj, string message)
        {
            obj.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(obj, null);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
        }

        /// Adds the component and runs its Awake, as Unity does for an active object.
        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            Components.Add(component);
            Invoke(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            return Components.Find(component => component is T) as T;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    /// The game clock in seconds; the host moves it.
    public static class Time
    {
        public static float time { get; set; }
    }
}
