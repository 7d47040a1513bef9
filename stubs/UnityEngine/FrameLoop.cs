// Stand-in for the Unity engine's player loop: the host drives it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Each frame: Start once before a script's first Update, Update on active and enabled scripts, then
    /// the coroutines whose wait is over. An exception in a script is logged and the loop goes on.
    /// </summary>
    public static class FrameLoop
    {
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// How many coroutines have not ended yet.
        /// </summary>
        public static int RunningCoroutines => coroutines.Count;

        public static void Tick(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            behaviours.RemoveAll(behaviour => behaviour.destroyed);
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    if (!behaviour.started)
                    {
                        behaviour.started = true;
                        Call(behaviour, "Start");
                    }

                    Call(behaviour, "Update");
                }
            }

            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.owner || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(coroutine);
                }
                else if (!(coroutine.routine.Current is AsyncOperation operation) || operation.isDone)
                {
                    Step(coroutine);
                }
            }

            Input.EndFrame();
        }

        internal static void Add(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
        }

        /// <summary>
        /// Runs the coroutine up to its first yield, then once a frame while it waits for nothing or for
        /// an AsyncOperation that is done.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static void Step(Coroutine coroutine)
        {
            try
            {
                if (coroutine.routine.MoveNext())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.GetType().Name + ": " + e.Message);
            }

            coroutines.Remove(coroutine);
        }

        /// <summary>
        /// Calls one of the engine's messages (Start, Update, OnEnable, OnDisable) where the script has it.
        /// </summary>
        internal static void Call(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogError(e.GetType().Name + ": " + e.Message);
            }
        }
    }
}
