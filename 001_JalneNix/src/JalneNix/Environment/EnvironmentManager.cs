/*
 * Subsystem that tracks the current AreaEnvironment. Switching to a different area fades the old
 * one out after 0.2 s and the new one in over 1.5 s. The first area, or the same area again, goes
 * straight to full volume.
 */
using System;
using JalneNix.Environment;
using UnityEngine;

namespace JalneNix.Environment
{
    public class EnvironmentManager : ISubsystem
    {
        private AreaEnvironment CurrentEnvironment { get; set; }

        public void SetEnvironment(AreaEnvironment environment)
        {
            if (CurrentEnvironment && CurrentEnvironment != environment)
            {
                CurrentEnvironment.VolumeDown(0.2f, 1.5f);
                CurrentEnvironment = environment;
                CurrentEnvironment.VolumeUp(0f, 1.5f);            
            }
            else
            {
                CurrentEnvironment = environment;
                CurrentEnvironment.VolumeUp(0f, 0f);
            }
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
    }
}
