// Stand-in for the Unity engine (UnityEngine): the scene's objects and components, and the engine
// services that the scripts call. It is not the engine: it holds only what the scripts and the
// example host use, written from their calls, so that the scripts run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the scene graph in memory: each new GameObject registers its transform as a root in
    /// SceneRunner, and reparenting moves it between that list and a parent's children. World
    /// position, rotation and scale are worked out on demand by walking the parent chain.
    /// Components sit in a per-object list in the order added, so GetComponent returns the first
    /// match. Scripts' methods are reached by name through SceneRunner.Call, for Awake when a
    /// script is added and for SendMessage.
    /// </summary>
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        // A destroyed object tests false, as in the engine.
        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

        // Takes the object and its children out of the scene; a second call does nothing more.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.Detach();
                // Removal happens at once in this stub, while the engine defers Destroy to the end
                // of the frame, so later code in the same frame finds the object already gone
                // here.
                gameObject.MarkDestroyed();
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
        }

        // Copies a GameObject and its children into the scene, at the given position and rotation.
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = ((GameObject)original).Copy();
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }
    }

    public enum PrimitiveType { Sphere, Cylinder }

    public enum Space { Self }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
            SceneRunner.roots.Add(transform);
        }

        /// <summary>
        /// Only the flag changes in this stub; the engine also calls OnEnable or OnDisable, and
        /// calls Awake when an object that was inactive when its script was added first becomes
        /// active.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            if (typeof(T) == typeof(TextMesh))
            {
                // A TextMesh is drawn by a MeshRenderer, which the engine adds with it.
                AddComponent<MeshRenderer>();
            }
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour && activeInHierarchy)
            {
                SceneRunner.Call(component, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Calls the named method on every script of this object.
        public void SendMessage(string methodName, object value)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                SceneRunner.Call(behaviour, methodName, value);
            }
        }

        // The first object active in the hierarchy with that name, anywhere in the scene.
        public static GameObject Find(string name) => SceneRunner.ActiveObjects().FirstOrDefault(o => o.name == name);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject primitive = new GameObject(type.ToString());
            primitive.AddComponent<MeshRenderer>();
            primitive.AddComponent<Collider>();
            return primitive;
        }

        internal GameObject Copy()
        {
            // Only names, active flags and transforms are copied; the engine's Instantiate also
            // clones every component, which this copy leaves out.
            GameObject copy = new GameObject(name);
            copy.activeSelf = activeSelf;
            copy.transform.localScale = transform.localScale;
            foreach (Transform child in transform)
            {
                Transform childCopy = child.gameObject.Copy().transform;
                childCopy.parent = copy.transform;
                childCopy.localPosition = child.localPosition;
                childCopy.localRotation = child.localRotation;
                childCopy.localScale = child.localScale;
            }
            return copy;
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (Transform child in transform)
            {
                child.gameObject.MarkDestroyed();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public sealed class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform(GameObject owner)
        {
            gameObject = owner;
        }

        // Setting the parent keeps the world position, rotation and scale, as the engine does.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                Detach();
                parentTransform = value;
                (value == null ? SceneRunner.roots : value.children).Add(this);
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = value == null ? Vector3.one : value.lossyScale;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles { set => rotation = Quaternion.Euler(value.x, value.y, value.z); }

        public Vector3 up => rotation * Vector3.up;

        Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }

        Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            Vector3 unscaled = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(unscaled.x / localScale.x, unscaled.y / localScale.y, unscaled.z / localScale.z);
        }

        // Points the local Z axis at the point, keeping the Y axis up.
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 forward = worldPosition - position;
            if (forward.magnitude > 1e-6f)
            {
                rotation = Quaternion.LookRotation(forward, Vector3.up);
            }
        }

        // Turns about the object's own axes.
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        // Looks only at the direct children, active or not.
        public Transform Find(string name) => children.FirstOrDefault(child => child.name == name);

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }

        internal void Detach() => (parentTransform == null ? SceneRunner.roots : parentTransform.children).Remove(this);
    }

    public class Collider : Component { }

    public class Rigidbody : Component
    {
        public float maxAngularVelocity = 7;
        public bool isKinematic;
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }

    public class MeshRenderer : Renderer { }

    public class TextMesh : Component
    {
        public string text = "";
        public float characterSize = 1;
        public Color color = Color.white;
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);

        public static void LogErrorFormat(string format, params object[] args) => Console.Error.WriteLine(format, args);
    }

    public static class Application
    {
        // False, as in a built player; only a test sets it.
        public static bool isEditor;
    }

    public static class Resources
    {
        // A blank object named after the placeholder file under Resources/ beside the program, or
        // null where there is none. It is an asset, not an object of the scene.
        public static Object Load(string path, Type systemTypeInstance)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(folder) || !Directory.EnumerateFiles(folder, path + ".*").Any())
            {
                return null;
            }
            // The type argument is ignored and no asset content is read, unlike the engine, which
            // loads the asset of that type.
            GameObject asset = new GameObject(Path.GetFileName(path));
            asset.transform.Detach();
            return asset;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }
}
