/*
 * Passes each log message unchanged to Unity's Debug.Log.
 */
using UnityEngine;

namespace GalmeVex
{
    /// <summary>
    /// 日志
    /// </summary>
    public static class Debuger
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
