 

/*
 * A StandaloneInputModule that reads input through the sibling CrossPlatformBaseInput and keeps
 * the UI selection from being lost.
 */
using UnityEngine;

using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
 

namespace Seldemex.CrossPlatformInputExtensions
{
    [RequireComponent(typeof(CrossPlatformBaseInput))]
    public class CrossPlatformInputModule : StandaloneInputModule
    {
        private GameObject tempSelectedGameObject;

        protected override void Awake()
        {
            base.Awake();

            // Assigned after base.Awake, so every later Process call reads input through the
            // cross-platform source.
            inputOverride = GetComponent<CrossPlatformBaseInput>();
        }

        public override void Process()
        {
            var selectedObject = eventSystem.currentSelectedGameObject;
             

            base.Process();
            // If processing cleared the selection, the object selected before this pass is
            // restored. If it was already null, null is set again.
            if(eventSystem.currentSelectedGameObject == null) eventSystem.SetSelectedGameObject(selectedObject);
        }
    }
}
