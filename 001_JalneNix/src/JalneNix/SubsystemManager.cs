/*
 * A static registry of subsystems with a fixed lifecycle. Each subsystem registers itself before
 * initialization. InitializeSystems then runs them in registration order and signals
 * OnInitialized, and DisposeSystems tears them down and empties the list. GetSystem finds a
 * subsystem by type through a generic static cache.
 */
using System;
using System.Collections.Generic;
using ORLL;
using Skeu;
using UniRx;

namespace JalneNix
{
    public static class SubsystemManager
    {
        public static bool IsInitialized { get; private set; } = false;

        private static Subject<Unit> onInitialized = new Subject<Unit>();
        public static IObservable<Unit> OnInitialized => onInitialized;
        
        private static List<ISubsystem> subsystems = new List<ISubsystem>();
        public static IReadOnlyList<ISubsystem> Subsystems => subsystems;


        public static void InitializeSystems()
        {
            if (IsInitialized) throw new InvalidOperationException($"{nameof(SubsystemManager)} has already initialized.");
            IsInitialized = true;

            foreach (var subsystem in subsystems) subsystem.InitializeSystem();
            
            // A plain Subject does not replay, so subscribers added after this call miss the event
            // and should check IsInitialized instead.
            onInitialized.OnNext(Unit.Default);
        }

        public static void DisposeSystems()
        {
            if (!IsInitialized) throw new InvalidOperationException($"{nameof(SubsystemManager)} has not initialized yet.");
            IsInitialized = false;
            
            foreach (var subsystem in subsystems) subsystem.DisposeSystem();
            // Only the list is cleared. The cache keeps old instances until a later Register of
            // the same type overwrites them.
            subsystems.Clear();
        }

        public static T GetSystem< T>() where T : ISubsystem
        {
            if(!IsInitialized) throw new InvalidOperationException($"{nameof(SubsystemManager)} has not initialized yet.");
            return SubsystemCache<T>.Value;
        }

        public static void Register<T>(this T subsystem) where T : ISubsystem
        {
            if(IsInitialized) throw new InvalidOperationException($"You can't register subsystems after {nameof(SubsystemManager)} is initialized.");
            
            // The key is the static type T at the call site. A second registration of the same T
            // replaces the cached instance, but both stay in the list and are initialized.
            SubsystemCache<T>.Value = subsystem;
            subsystems.Add(subsystem);
        }

        private static class SubsystemCache<T> where T : ISubsystem
        {
            public static T Value { get; set; }
        }

    }
}
