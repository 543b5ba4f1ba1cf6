/*
 * On circuit activation, calls Act on the FieldEvent component on the same GameObject.
 */
using JalneNix.EventSystem;
using UnityEngine;

namespace JalneNix.Circuit
{
    public class FieldEventCircuitActivator : CircuitActivatable
    {
        protected override void OnActivated()
        {
            base.OnActivated();
            GetComponent<FieldEvent>().Act();
        }
    }
}
