using UnityEngine;

namespace ORLL.Unity
{
    /// <summary>
    /// Writes the Localizer's messages to the Unity console.
    /// </summary>
    public class UnityLogger : ILocalizerLogger
    {
        public void Log(string message)
        {
            Debug.Log(message);
        }

        public void LogWarning(string message)
        {
            Debug.LogWarning(message);
        }

        public void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
