// Stand-in for the Android app: the Java class that the scripts call. Each call is written to the
// console, so that a run shows what the app would receive.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            Console.WriteLine($"Android: {methodName}({string.Join(", ", args)})");
            return default;
        }

        public void Dispose()
        {
        }
    }
}
