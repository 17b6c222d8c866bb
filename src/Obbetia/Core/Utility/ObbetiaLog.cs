/*
 * Writes console messages with a coloured Obbetia prefix through Unity's Debug.Log, offers an
 * inch-to-meter constant, and reports the version of the assembly that holds this code.
 */
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

namespace Obbetia.Core.Utility
{
    /// <summary>
    /// Wrapper for logging-related functionality.
    /// </summary>
    public static class ObbetiaLog 
    { 
        /// <summary>
        /// Multiply inches by this to get meters, so 24 inches gives 0.6096.
        /// </summary>
        public const float INCH2M = 0.0254f;

        // Standard log
        public static void Log<T>(T message)
        {
            // The message's ToString is called, so a null reference-type message throws instead of
            // logging.
            UnityEngine.Debug.Log("<color=green>Obbetia</color>: " + message.ToString());
        }

        // Warning
        public static void LogWarning<T>(T message)
        {
            UnityEngine.Debug.Log("<color=yellow>Obbetia</color>: " + message.ToString());
        }

        public static void LogWarning<T, K>(T message, K obj)
        {
            UnityEngine.Debug.Log("<color=yellow>Obbetia</color>: " + message.ToString() + "\t" + obj.ToString());
        }

        // Error
        public static void LogError<T>(T message)
        {
            UnityEngine.Debug.Log("<color=red>Obbetia</color>:" + message.ToString());
        }

        public static System.Version SDKVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }
    }
}
