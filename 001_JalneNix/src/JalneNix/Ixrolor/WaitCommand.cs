/*
 * Event command that completes its handle after the configured number of seconds. The timer
 * ignores the time scale, so the wait still runs out while the game is paused.
 */
using System;
using Ixrolor;
using UnityEngine;
using UniRx;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "ウェイト")]
    public class WaitCommand : EventCommand
    {
        [SerializeField]
        private float seconds;

        private void Start()
        {
        }

        private void Update()
        {
            
        }

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            // The timer emits once on the main-thread scheduler, and that single emission
            // completes the handle.
            Observable.Timer(TimeSpan.FromSeconds(seconds), Scheduler.MainThreadIgnoreTimeScale).Subscribe(_ => handle.Complete());
        }
    }
}
