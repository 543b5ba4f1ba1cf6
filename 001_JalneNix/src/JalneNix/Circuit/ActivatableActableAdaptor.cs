/*
 * Bridges the circuit system to an IActable: when the circuit activates this component, it calls
 * Act on the serialized target, or logs a warning if the target does not implement IActable.
 */
using JalneNix.Operation;
using Seldemex.Utilities;
using UnityEngine;

namespace JalneNix.Circuit
{
    public class ActivatableActableAdaptor : CircuitActivatable
    {
        [SerializeField]
        [TypeRestriction(typeof(IActable))]
        private MonoBehaviour target;
        
        /// <summary>
        /// Editor reset picks an IActable on the same GameObject as the default target.
        /// </summary>
        void Reset()
        {
            this.target = GetComponent<IActable>() as MonoBehaviour;
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            if (target is IActable actable)
            {
                actable.Act();
            }
            else
            {
                Debug.LogWarning($"ActivatableActableAdaptor: target is not IActable. ");
            }
        }
    }
}
