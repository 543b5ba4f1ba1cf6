/*
 * Applies a Wwise state as the current environment effect, falling back to stNone when the given
 * state is null or IsValid returns false. It registers itself with SubsystemManager; its
 * initialize and dispose steps do nothing.
 */
using Seldemex.Utilities;
using UnityEngine;
using AK.Wwise;

namespace JalneNix
{
    public class EnvironmentEffectSystem : MonoBehaviour, ISubsystem, ILoggerSubject
    {
        [SerializeField]
        private State stNone;
        
        public void Set(State stEffect)
        {
            if (stEffect != null && stEffect.IsValid())
                stEffect.SetValue();
            else
                stNone.SetValue();
        }

        public void RegisterSystem()
        {
            SubsystemManager.Register(this);
        }

        public void InitializeSystem()
        {
        }

        public void DisposeSystem()
        {
        }

        public string LoggerName => "EnvironmentEffectSystem";
    }
}
