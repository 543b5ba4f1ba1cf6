/*
 * Holds one body segment's height, read by the parent's DepthToPosition, plus a reference to that
 * parent and an activation flag.
 */
#nullable enable
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalneNix.Entities
{
    public class AmorphousPhiUnit : MonoBehaviour
    {
        [SerializeField]
        private float height;

        public bool IsActivated { get; private set; }

        /// <summary>
        /// Null until the parent's Start calls InitializeUnit.
        /// </summary>
        public AmorphousPhi Parent { get; private set; } = null!;

        public void ActivateUnit()
        {
            IsActivated = true;
        }
        
        public void DeactivateUnit()
        {
            IsActivated = false;
        }

        public void InitializeUnit(AmorphousPhi parent)
        {
            Parent = parent;
        }

        private void NotifyDestroyed()
        {
            
        }

        public float Height => height;
    }
}
