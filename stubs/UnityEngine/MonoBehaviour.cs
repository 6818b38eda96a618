// Stand-in for the Unity engine: behaviours, coroutines and the frame loop that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs behaviour callbacks by reflection: Awake and OnEnable when added, or deferred while a
    /// layout builds, then Start, Update and coroutine steps in each Frame the host drives.
    /// Behaviour here has no enabled flag, unlike Unity's.
    /// </summary>
    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// The first step runs at once; the rest run in the coroutine phase of each frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutine.done = true;
            coroutines.Remove(coroutine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in coroutines)
            {
                coroutine.done = true;
            }
            coroutines.Clear();
        }

        internal void StepCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                // Coroutines of an inactive object only pause here and resume when it is
                // reactivated, while Unity stops them when the object is deactivated.
                if (gameObject.activeInHierarchy)
                {
                    coroutine.Step();
                }
            }
            coroutines.RemoveAll(coroutine => coroutine.done);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// null or a plain value waits a frame, WaitForSeconds waits game time, a yielded IEnumerator or
    /// Coroutine is waited for until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Coroutine waitingFor;
        float resumeTime;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            stack.Push(routine);
        }

        internal void Step()
        {
            if (done || (waitingFor != null && !waitingFor.done) || Time.time < resumeTime)
            {
                return;
            }
            waitingFor = null;
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    object current = top.Current;
                    if (current is WaitForSeconds)
                    {
                        resumeTime = Time.time + ((WaitForSeconds)current).seconds;
                        return;
                    }
                    if (current is Coroutine)
                    {
                        waitingFor = (Coroutine)current;
                        if (waitingFor.done)
                        {
                            continue;
                        }
                        return;
                    }
                    if (current is IEnumerator && current != top)
                    {
                        stack.Push((IEnumerator)current);
                        continue;
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            done = true;
        }
    }

    /// <summary>
    /// The frame loop is the host's: each Frame runs pending Start calls, Update on active behaviours,
    /// then coroutine steps, with Time advanced by deltaTime.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static List<MonoBehaviour> pendingAwake;

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // realtimeSinceStartup follows the frames' deltaTime here, not the wall clock as in
            // Unity.
            Time.realtimeSinceStartup += deltaTime;
            foreach (MonoBehaviour behaviour in pendingStart.ToArray())
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    pendingStart.Remove(behaviour);
                    object routine = Call(behaviour, "Start");
                    if (routine is IEnumerator)
                    {
                        behaviour.StartCoroutine((IEnumerator)routine);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.gameObject.activeInHierarchy && !behaviour.destroyed)
                {
                    Call(behaviour, "Update");
                }
            }
            // LateUpdate and FixedUpdate are never called here, unlike Unity.
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                behaviour.StepCoroutines();
            }
        }

        /// <summary>
        /// While a layout is built, Awake waits until every object and field of it is in place, as in Unity.
        /// </summary>
        internal static void DeferAwake()
        {
            pendingAwake = new List<MonoBehaviour>();
        }

        internal static void RunDeferredAwake()
        {
            List<MonoBehaviour> awaking = pendingAwake;
            pendingAwake = null;
            foreach (MonoBehaviour behaviour in awaking)
            {
                Awake(behaviour);
            }
        }

        internal static void Add(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            pendingStart.Add(behaviour);
            if (pendingAwake != null)
            {
                pendingAwake.Add(behaviour);
            }
            else
            {
                Awake(behaviour);
            }
        }

        /// <summary>
        /// Awake and OnEnable run here even when the object is inactive, while Unity waits until it
        /// becomes active.
        /// </summary>
        static void Awake(MonoBehaviour behaviour)
        {
            Call(behaviour, "Awake");
            Call(behaviour, "OnEnable");
        }

        internal static void Remove(MonoBehaviour behaviour)
        {
            // OnDisable is not called before OnDestroy here, though Unity calls it.
            Call(behaviour, "OnDestroy");
            behaviour.StopAllCoroutines();
            behaviours.Remove(behaviour);
            pendingStart.Remove(behaviour);
        }

        static object Call(MonoBehaviour behaviour, string methodName)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), methodName);
            return method == null ? null : Invoke(behaviour, method, null);
        }

        internal static object Invoke(Component target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Finds a method with no or one parameter, private ones of base classes included.
        /// </summary>
        internal static MethodInfo FindMethod(Type type, string methodName)
        {
            string key = type.FullName + ":" + methodName;
            MethodInfo found;
            if (!methods.TryGetValue(key, out found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.Name == methodName && method.GetParameters().Length <= 1)
                        {
                            found = method;
                            break;
                        }
                    }
                }
                methods[key] = found;
            }
            return found;
        }
    }
}
