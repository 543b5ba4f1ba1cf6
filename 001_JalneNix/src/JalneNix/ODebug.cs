/*
 * Wraps Unity's Debug logging behind one global switch that starts out enabled. Every overload
 * ends in one of the four base methods, which log nothing while disabled. The extension overloads
 * for ILoggerSubject add the sender's name in bold rich text in front of the message.
 */
using System;
using UnityEngine;

namespace JalneNix
{
    public static class ODebug
    {
        static readonly bool enabledByDefault = true;

        /// <summary>
        /// Static and process-wide: Disable silences all callers until Enable is called.
        /// </summary>
        private static bool enabled = enabledByDefault;

        public static void Enable()
        {
            enabled = true;
        }

        public static void Disable()
        {
            enabled = false;
        }

        public static void Log(string message, UnityEngine.Object context = null)
        {
            if (enabled) Debug.Log(message, context);
        }

        public static void LogWarning(string message, UnityEngine.Object context = null)
        {
            if (enabled) Debug.LogWarning(message, context);
        }

        public static void LogError(string message, UnityEngine.Object context = null)
        {
            if (enabled) Debug.LogError(message, context);
        }

        public static void LogException(Exception exception, UnityEngine.Object context = null)
        {
            if (enabled) Debug.LogException(exception, context);
        }

        /// <summary>
        /// With LoggerName "Save" and message "ok", this logs "[&lt;b&gt;Save&lt;/b&gt;] ok".
        /// </summary>
        public static void Log(this ILoggerSubject sender, string message, UnityEngine.Object context = null)
        {
            Log("[<b>" + sender.LoggerName + "</b>] " + message, context);
        }

        public static void LogWarning(this ILoggerSubject sender, string message, UnityEngine.Object context = null)
        {
            LogWarning("[<b>" + sender.LoggerName + "</b>] " + message, context);
        }

        public static void LogError(this ILoggerSubject sender, string message, UnityEngine.Object context = null)
        {
            LogError("[<b>" + sender.LoggerName + "</b>] " + message, context);
        }

        /// <summary>
        /// The exception is passed on as it is, with no name prefix.
        /// </summary>
        public static void LogException(this ILoggerSubject sender, Exception exception, UnityEngine.Object context = null)
        {
            LogException(exception, context);
        }

        /// <summary>
        /// The generic forms match the same calls for any ILoggerSubject type; for a struct sender
        /// they read LoggerName without boxing.
        /// </summary>
        public static void Log<T>(this T sender, string message, UnityEngine.Object context = null) where T : ILoggerSubject
        {
            Log("[<b>" + sender.LoggerName + "</b>] " + message, context);
        }

        public static void LogWarning<T>(this T sender, string message, UnityEngine.Object context = null) where T : ILoggerSubject
        {
            LogWarning("[<b>" + sender.LoggerName + "</b>] " + message, context);
        }

        public static void LogError<T>(this T sender, string message, UnityEngine.Object context = null) where T : ILoggerSubject
        {
            LogError("[<b>" + sender.LoggerName + "</b>] " + message, context);
        }

        public static void LogException<T>(this T sender, Exception exception, UnityEngine.Object context = null) where T : ILoggerSubject
        {
            LogException(exception, context);
        }
    }
}
