/*
 * Base for components an area turns on or off with its environment, plus two kinds. One holds a
 * lock on the current player's liberation while it is enabled and its area is active. The other
 * sets a list of Wwise states when the area activates.
 */
using System;
using AK.Wwise;
using JalneNix;
using UniRx;
using UnityEngine;
using UnityEngine.Assertions;

namespace JalneNix.Environment
{
    public abstract class EnvironmentSwitchable : MonoBehaviour
    {
        public abstract void Switch(bool isActive);
    }

    public class EnvironmentSwitchableLiberationLocker : EnvironmentSwitchable
    {
        
        /// <summary>
        /// Tracks the enabled state, the last Switch value, and whether a lock is currently held.
        /// </summary>
        private bool isLockedSelf;
        private bool isLockedArea;
        private bool isLocked;

        private void OnEnable()
        {
            isLockedSelf = true;

            UpdateLockedState();
        }

        private void OnDisable()
        {
            isLockedSelf = false;
            
            UpdateLockedState();
        }

        public override void Switch(bool isActive)
        {
            Debug.Log("Switch " + isActive);
            
            isLockedArea = isActive;

            UpdateLockedState();
        }

        private void UpdateLockedState()
        {
            // Before the main system is initialized, the check is deferred. It reruns once the
            // status first becomes Initialized, and the subscription is disposed with this
            // component.
            if (MainSystem.Instance && MainSystem.Instance.Status.Value != MainSystemStatus.Initialized)
            {
                MainSystem.Instance.Status.First(s => s == MainSystemStatus.Initialized)
                    .Subscribe(_ => UpdateLockedState()).AddTo(this);
                
                return;
            }
            
            if (!SubsystemManager.IsInitialized) {
                Debug.LogWarning("Uninitialized");
                return;
            }
            
            var system = SubsystemManager.GetSystem<PlayerSystem>();
            if (!system)
            {
                return;
            }

            if (system.CurrentPlayerSubject == null)
            {
                return;
            }


            // Lock and Unlock are called only on a change, passing this component as the holder so
            // it can release its own lock later.
            var isLocked = isLockedSelf && isLockedArea;

            if (!this.isLocked && isLocked)
            {
                Debug.Log("Lock");
                system.CurrentPlayerSubject.IsLiberationLocked.Lock(this);
            }

            if (this.isLocked && !isLocked)
            {
                Debug.Log("Unlock");
                system.CurrentPlayerSubject.IsLiberationLocked.Unlock(this);
            }

            this.isLocked = isLocked;
        }
    }

    public class EnvironmentSwitchableWwiseState : EnvironmentSwitchable
    {
        [SerializeField]
        private State[] stActive;

        public override void Switch(bool isActive)
        {
            // Deactivation sets nothing; states set on activation stay until something else
            // changes them.
            if (isActive && stActive != null)
            {
                foreach (var state in stActive)
                {
                    state.SetValue(); 
                }
            }
        }
    }
}
