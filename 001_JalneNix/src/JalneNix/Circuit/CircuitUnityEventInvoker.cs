/*
 * Invokes an Inspector-configured UnityEvent each time the circuit activates; deactivation
 * triggers nothing.
 */
using UnityEngine;
using UnityEngine.Events;


namespace JalneNix.Circuit
{
    public class CircuitUnityEventInvoker : CircuitActivatable
    {
        [SerializeField]
        private UnityEvent onActivated;

        protected override void OnActivated()
        {
            this.onActivated?.Invoke();
        }
    }
}
