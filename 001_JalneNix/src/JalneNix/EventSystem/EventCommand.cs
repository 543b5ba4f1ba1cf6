/*
 * Defines the base type for one step of an event script and an attribute that gives command
 * classes a menu path. Subclasses override Execute to return a stream that completes when their
 * step is done. The ExecutionMode stored on each command asset tells EventCommandList whether to
 * wait for that completion before starting the next line.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace JalneNix.EventSystem
{
    public class EventCommand : ScriptableObject
    {
        [SerializeField]
        ExecutionModeType _ExecutionMode;

        public ExecutionModeType ExecutionMode => _ExecutionMode;

        /// <summary>
        /// The base has no child commands and returns null rather than an empty list, so callers
        /// must check for null.
        /// </summary>
        public virtual List<EventCommand> GetChildEventCommands() => null;
        
        public virtual string DigestMessage() => "";

        /// <summary>
        /// Execute is called once per command at runtime.
        /// It must return IObservable stream and complete it when the command is completed.
        /// </summary>
        public virtual IObservable<Unit> Execute(EventExecutionContext context)
        {
            Debug.Log("EventCommand: Default implemention");
            var stream = new Subject<Unit>();
            // The Subject only fires at the end of the next frame, so a caller that subscribes
            // right after Execute returns still sees the emission and the completion. A Sync line
            // using this default therefore waits about one frame.
            Observable.NextFrame(FrameCountType.EndOfFrame).Subscribe(_ =>
            {
                stream.OnNext(Unit.Default);
                stream.OnCompleted();
            });
            return stream;
        }
    }

    /// <summary>
    /// AllowMultiple lets one class appear under several menu paths, and Inherited = false keeps
    /// subclasses from picking up their base's paths.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class,
    Inherited = false, AllowMultiple = true)]
    public class EventCommandAttribute : System.Attribute
    {
        public EventCommandAttribute(string addCommandMenuPath)
        {
            AddCommandMenuPath = addCommandMenuPath;
        }

        public string AddCommandMenuPath { get; }
    }
}
