using System.Collections;
using UnityEngine;

namespace GalmeVex
{
    /// <summary>
    /// Runs coroutines for classes that are no MonoBehaviour, on one object made on first use.
    /// </summary>
    public static class MonoBehaviourHelper
    {
        private static CoroutineRunner runner;

        public static void StartCoroutine(IEnumerator routine)
        {
            if (!runner)
            {
                runner = new GameObject("MonoBehaviourHelper").AddComponent<CoroutineRunner>();
            }

            runner.StartCoroutine(routine);
        }

        private class CoroutineRunner : MonoBehaviour
        {
        }
    }
}
