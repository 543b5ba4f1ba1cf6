/*
 * Posts evActivate on this GameObject when the logic object becomes active and evDeactivate when
 * it becomes inactive. TriggerOnRestore decides whether loading a saved state also posts them.
 */
using UnityEngine;
using AK.Wwise;

namespace JalneNix.LogicGraphs
{
    public class LogicObjectWwiseEventTrigger: MonoBehaviour, ILogicObjectEventHandler
    {
        [SerializeField]
        private bool triggerOnRestore;

        [SerializeField]
        private AK.Wwise.Event evActivate;

        [SerializeField]
        private AK.Wwise.Event evDeactivate;

        public bool TriggerOnRestore => triggerOnRestore;

        public void OnStateChanged(bool isActive)
        {
            if (isActive)
            {
                evActivate.Post(gameObject);
            }
            else
            {
                evDeactivate.Post(gameObject);
            }
        }
    }
}
