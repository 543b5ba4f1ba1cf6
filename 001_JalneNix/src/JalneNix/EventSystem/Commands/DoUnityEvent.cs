/*
 * Invokes a UnityEvent chosen by key from the execution context's references, then completes
 * through the base Execute. A key that is not found only logs a warning.
 */
using UniRx;
using System;
using System.Linq;

namespace JalneNix.EventSystem.Commands
{
    [EventCommand("Other")]
    public class DoUnityEvent : EventCommand
    {
        [UnityEngine.SerializeField]
        private string Key;

        public override IObservable<Unit> Execute(EventExecutionContext context)
        {
            // The first reference with a matching Key wins, so entries with a duplicate key are
            // never invoked.
            var @event = context.UnityEventReferences.FirstOrDefault(a => a.Key == Key);
            if (@event != null)
            {
                @event.Event.Invoke();
            }
            else
            {
                UnityEngine.Debug.LogWarning(
                    $"DoUnityEvent: UnityEvent {Key} was not found in this context.");
            }

            return base.Execute(context);
        }

        public override string DigestMessage()
        {
            return "";
        }
    }
}
