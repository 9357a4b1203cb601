/*
 * Thin gate in front of Unity's Debug logging: each public method passes its message on with a
 * null context object, and the shared static EnableLog flag, checked on every call, turns all
 * three levels off at once.
 */
using UnityEngine;

namespace wishTool.Debuger
{
    public class Debuger
    {
        /// <summary>
        /// Static and public, so setting it to false anywhere silences every later call until it is
        /// set back.
        /// </summary>
        public static bool EnableLog = true;

        public static void Log(object message)
        {
            Log(message, null);
        }

        private static void Log(object message, Object context)
        {
            if (EnableLog)
            {
                Debug.Log(message, context);
            }
        }

        public static void LogError(object message)
        {
            LogError(message, null);
        }

        private static void LogError(object message, Object context)
        {
            if (EnableLog)
            {
                Debug.LogError(message, context);
            }
        }

        public static void LogWarning(object message)
        {
            LogWarning(message, null);
        }

        private static void LogWarning(object message, Object context)
        {
            if (EnableLog)
            {
                Debug.LogWarning(message, context);
            }
        }
    }
}
