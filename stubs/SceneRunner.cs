// Stand-in for the Unity engine's player loop: the part of the engine that the example host calls.
// It runs the scripts' frames over the scene, and empties the scene for tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class SceneRunner
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static IEnumerable<GameObject> RootObjects => roots.Select(root => root.gameObject).ToList();

        // Start once for each script before its first Update, then Update, then LateUpdate. Each
        // phase runs over the enabled scripts of objects active in the hierarchy when it begins:
        // one deactivated during the phase is skipped, one activated waits for the next frame.
        public static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in Phase(behaviour => !started.Contains(behaviour)))
            {
                started.Add(behaviour);
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Phase(started.Contains))
            {
                Call(behaviour, "Update");
            }
            foreach (MonoBehaviour behaviour in Phase(started.Contains))
            {
                Call(behaviour, "LateUpdate");
            }
        }

        public static void Clear()
        {
            roots.Clear();
            started.Clear();
        }

        internal static IEnumerable<GameObject> ActiveObjects() => roots.ToList().SelectMany(ActiveObjects);

        static IEnumerable<GameObject> ActiveObjects(Transform transform)
        {
            if (!transform.gameObject.activeSelf)
            {
                return Enumerable.Empty<GameObject>();
            }
            return new[] { transform.gameObject }.Concat(transform.Cast<Transform>().ToList().SelectMany(ActiveObjects));
        }

        static IEnumerable<MonoBehaviour> Phase(Func<MonoBehaviour, bool> due)
        {
            List<MonoBehaviour> running = ActiveObjects().SelectMany(o => o.components.OfType<MonoBehaviour>())
                .Where(behaviour => behaviour.enabled && due(behaviour)).ToList();
            return running.Where(behaviour => behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy);
        }

        // Calls a script's method by name, private ones too, as the engine does. An exception it
        // throws is logged to standard error, and the frame goes on.
        internal static void Call(Component target, string methodName, params object[] args)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, methodName), out MethodInfo method))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type declaring = type; method == null && declaring != null; declaring = declaring.BaseType)
                {
                    method = declaring.GetMethod(methodName, flags);
                }
                methods[(type, methodName)] = method;
            }
            try
            {
                method?.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }
}
