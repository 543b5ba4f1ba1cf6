/*
 * Wraps one serialized exposed GameObject reference so that an array of targets can be serialized
 * and read through Target.
 */
using UnityEngine;

namespace LogicGraphs
{
    [System.Serializable]
    public class ExposedReferenceContainerGameObject
    {
        [SerializeField]
        private ExposedReference<GameObject> target;

        public ExposedReference<GameObject> Target => target;
    }
}
