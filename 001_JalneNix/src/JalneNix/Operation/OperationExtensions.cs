/*
 * Returns the GameObject of an IOperatable that is a MonoBehaviour, or null for any other
 * implementer.
 */
using UnityEngine;

namespace JalneNix.Operation
{
    public static class OperationExtensions
    {
        public static GameObject GetGameObject(this IOperatable operatable)
        {
            var monoBehaviour = operatable as MonoBehaviour;
            return monoBehaviour != null ? monoBehaviour.gameObject : null;
        }
    }
}
