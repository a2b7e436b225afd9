// Stand-in for the Unity engine: objects, components and scripts, written from what the game's
// scripts call. Nothing is drawn; Engine runs the frames for the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            Engine.destroyQueue.Add(obj);
        }

        public static GameObject Instantiate(GameObject original)
        {
            return original.Copy();
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = original.Copy();
            copy.transform.SetParent(parent);
            return copy;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            Engine.kept.Add(target as GameObject ?? ((Component)target).gameObject);
        }

        internal Object Clone()
        {
            return (Object)MemberwiseClone();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool inScene;
        internal bool destroyed;

        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>A GameObject outside the scene is a prefab: never updated, only copied.</summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            if (inScene) Engine.objects.Add(this);
            AddComponent<Transform>();
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                // A RectTransform takes the place of the plain Transform.
                components.Remove(transform);
                transform = t;
            }
            components.Add(c);
            if (inScene) Engine.Register(c);
        }

        internal GameObject Copy()
        {
            GameObject copy = (GameObject)Clone();
            copy.components = new List<Component>();
            copy.inScene = true;
            copy.transform = null;
            Engine.objects.Add(copy);
            foreach (Component c in components)
            {
                // Each component is a memberwise copy, so its references to other components still
                // point at the original's. Unity's Instantiate would remap them to the copy.
                copy.Attach((Component)c.Clone());
            }
            return copy;
        }
    }

    public class Component : Object
    {
        internal bool destroyed;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal bool Live
        {
            get { return !destroyed && gameObject.activeSelf && (!(this is Behaviour b) || b.enabled); }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        Transform parent;

        public void SetParent(Transform parent)
        {
            // Only stores the parent. Unlike Unity, a child's position does not follow its parent.
            this.parent = parent;
        }

        public void Translate(float x, float y, float z)
        {
            // Adds the offsets to position directly and ignores rotation, while Unity's Translate
            // moves in local space by default.
            position = new Vector3(position.x + x, position.y + y, position.z + z);
        }
    }

    public class RectTransform : Transform
    {
    }
}
