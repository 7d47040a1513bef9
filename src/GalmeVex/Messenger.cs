using System;
using System.Collections.Generic;

namespace GalmeVex
{
    /// <summary>
    /// Events by name: every listener of an event gets its argument, in the order they were added.
    /// </summary>
    public static class Messenger
    {
        private static readonly Dictionary<string, List<Delegate>> listeners = new Dictionary<string, List<Delegate>>();

        public static void AddListener<T>(string eventName, Action<T> handler)
        {
            if (!listeners.TryGetValue(eventName, out List<Delegate> list))
            {
                list = new List<Delegate>();
                listeners.Add(eventName, list);
            }

            list.Add(handler);
        }

        public static void Broadcast<T>(string eventName, T arg)
        {
            if (!listeners.TryGetValue(eventName, out List<Delegate> list))
            {
                return;
            }

            foreach (Delegate handler in list.ToArray())
            {
                ((Action<T>)handler)(arg);
            }
        }
    }
}
