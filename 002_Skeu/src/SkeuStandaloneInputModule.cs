/*
 * Reads submit and cancel presses from Unity's legacy Input Manager, using button names set in the
 * inspector; each returns true only in the frame the button goes down.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Skeu
{
    public class SkeuStandaloneInputModule : SkeuInputModuleBase
    {
        [SerializeField]
        private string submitButton = "Submit";
        [SerializeField]
        private string cancelButton = "Cancel";

        public override bool GetSubmitButtonDown()
        {
            return Input.GetButtonDown(submitButton);
        }

        public override bool GetCancelButtonDown()
        {
            return Input.GetButtonDown(cancelButton);
        }
    }
}
