// Stand-in for the Unity engine API, so the game's scripts build and run without Unity.
// Log output goes to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => Console.WriteLine("Error: " + message);
    }
}
