/*
 * Publishes Time.unscaledTime to shaders as the global _UnscaledTime every frame. Register runs
 * once at startup and adds a player-loop step right after the script Update pass, so materials
 * rendered later in that frame read the current value.
 */
using Ixrolor;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.PlayerLoop;

namespace Seldemex.Utilities
{
    public static partial class UnscaledShaderTime
    {
        [RuntimeInitializeOnLoadMethod]
        private static void Register()
        {
            using (var modifier = new PlayerLoopModifier())
            {
                modifier.InsertAfter<Update.ScriptRunBehaviourUpdate>(new PlayerLoopSystem()
                {
                    updateDelegate = OnUpdate, type = typeof(UnscaledShaderTimeUpdate)
                });
            }
        }

        private static void OnUpdate()
        {
            Shader.SetGlobalFloat(UnscaledTime, Time.unscaledTime);
        }

        private static readonly int UnscaledTime = Shader.PropertyToID("_UnscaledTime");
    }
}
