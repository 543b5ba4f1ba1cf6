/*
 * Runs a fixed sequence on start to show that the lock callbacks fire only on transitions.
 */
using UnityEngine;

namespace Seldemex.Utilities
{
    public class LockerSubjectSample : MonoBehaviour
    {
        private void Start()
        {
            Test();
        }

        private void Test()
        {
            var sub = new LockerSubject(OnLocked, OnUnlocked);
            Debug.Log("Lock by \"A\"");
            sub.Lock("A");
            Debug.Log("Lock by \"B\"");
            // B joins an already locked subject, so no callback fires. OnUnlocked comes only after
            // B, the last key, is removed.
            sub.Lock("B");
            Debug.Log("Unlock by \"A\"");
            sub.Unlock("A");
            Debug.Log("Unlock by \"B\"");
            sub.Unlock("B");
            Debug.Log("Lock with using statement");
            // The session locks on entry and unlocks when the using block disposes it, so both
            // callbacks are logged around the inner message.
            using (sub.Lock())
            {
                Debug.Log("~~ in using statement ~~");
            }
        }
        
        private void OnLocked()
        {
            Debug.Log("LockerSubject has been locked.");
        }
        private void OnUnlocked()
        {
            Debug.Log("LockerSubject has been unlocked.");
        }
    }
}
