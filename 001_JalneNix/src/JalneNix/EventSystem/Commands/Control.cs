/*
 * Event commands in the Control category. Wait emits once after Duration seconds on the main
 * thread, ignoring time scale. WaitForCommands returns the context's AllCommandStreams observable.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Assertions;

namespace JalneNix.EventSystem.Commands
{
    [EventCommand("Control")]
    public class Wait : EventCommand
    {
        [SerializeField] private float Duration;

        public override IObservable<Unit> Execute(EventExecutionContext context)
        {
            // The timer emits one value and completes, and Select maps it to Unit.
            return Observable.Timer(TimeSpan.FromSeconds(Duration), Scheduler.MainThreadIgnoreTimeScale)
                .Select(_ => Unit.Default);
        }
    }
    
    [EventCommand("Control")]
    public class WaitForCommands : EventCommand
    {
        public override string DigestMessage()
        {
            return base.DigestMessage();
        }

        public override IObservable<Unit> Execute(EventExecutionContext context)
        {
            return context.EventCommandList.AllCommandStreams;
        }
    }
}
