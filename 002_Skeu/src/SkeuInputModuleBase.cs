/*
 * Abstract source of the submit and cancel presses that SkeuManager polls each frame.
 */
using UnityEngine;

namespace Skeu
{
    [RequireComponent(typeof(SkeuManager))]
    public abstract class SkeuInputModuleBase : MonoBehaviour
    {
        public abstract bool GetSubmitButtonDown();
        public abstract bool GetCancelButtonDown();
    }
}
