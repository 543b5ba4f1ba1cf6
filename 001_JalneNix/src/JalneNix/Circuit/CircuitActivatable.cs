/*
 * Base for objects driven by circuit activators. Each distinct activator that calls Activate
 * counts toward a threshold, and crossing it fires OnActivated or OnDeactivated for subclasses.
 * Invert flips the condition, and Start forces one callback so the initial state is reported to
 * the subclass.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


namespace JalneNix.Circuit
{
    public class CircuitActivatable : MonoBehaviour
    {
        [SerializeField]
        private int Requied = 1;

        /// <summary>
        /// Activators that are currently on. Duplicates are ignored, so one activator counts once
        /// however often it calls Activate.
        /// </summary>
        private List<ICircuitActivator> Activators = new List<ICircuitActivator>();

        public bool IsActive { get; private set; }

        public void Activate(ICircuitActivator activator)
        {
            if (Activators.Contains(activator) == false)
            {
                Activators.Add(activator);
            }

            UpdateActivationState();
        }

        public void Deactivate(ICircuitActivator activator)
        {
            if (Activators.Contains(activator))
            {
                Activators.Remove(activator);
            }

            UpdateActivationState();
        }

        [SerializeField]
        private bool Invert;

        private void UpdateActivationState()
        {
            // Example: with Requied 2 and one activator this is false. With Invert it becomes
            // true, so the object stays active until enough activators turn on.
            var meetsCondition = Activators.Count >= Requied;
            if (Invert)
            {
                meetsCondition = !meetsCondition;
            }

            // Callbacks fire only on a transition, so repeated calls that leave the state
            // unchanged do nothing further.
            if (!IsActive && meetsCondition)
            {
                IsActive = true;
                OnActivated();
            }

            if (IsActive && !meetsCondition)
            {
                IsActive = false;
                OnDeactivated();
            }
        }

        protected virtual void Start()
        {
            UpdateActivationState();
            ForceActivationCallback();
        }

        /// <summary>
        /// Unlike UpdateActivationState, this sets IsActive and calls the matching callback
        /// whatever the previous state was.
        /// </summary>
        protected void ForceActivationCallback()
        {
            var meetsCondition = Activators.Count >= Requied;
            if (Invert)
            {
                meetsCondition = !meetsCondition;
            }
            
            if (meetsCondition)
            {
                IsActive = true;
                OnActivated();
            }

            if (!meetsCondition)
            {
                IsActive = false;
                OnDeactivated();
            }
        }

        protected virtual void OnActivated()
        {
        }

        protected virtual void OnDeactivated()
        {
        }
    }
}
