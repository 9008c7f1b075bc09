// Stands in for Unity: game objects, their components and the scene that holds them. The host
// (the example) builds the level and calls the scripts' messages, as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// An object of the scene with its components; it has a Transform from the start.
    /// </summary>
    public class GameObject {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();

        public string name;
        public string tag = "Untagged";
        public int layer = 0;
        public Transform transform;

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// The first component of type T or of a subclass of it, or null.
        /// </summary>
        public T GetComponent<T>() where T : Component {
            foreach(Component component in components) {
                if(component is T found) {
                    return found;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) {
            return scene.Find(go => go.tag == tag);
        }

        /// <summary>
        /// Calls the method of that name, public or not and without arguments, on each
        /// MonoBehaviour of this object.
        /// </summary>
        public void SendMessage(string methodName) {
            foreach(Component component in components.ToArray()) {
                MethodInfo method = component is MonoBehaviour ? component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) : null;
                if(method != null) {
                    method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                }
            }
        }
    }

    public class Component {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
    }

    public static class Application {
        /// <summary>
        /// There are no scene files here: this only removes the current level's objects, and the
        /// host then builds the new level itself.
        /// </summary>
        public static void LoadLevel(string name) {
            GameObject.scene.Clear();
        }
    }
}
