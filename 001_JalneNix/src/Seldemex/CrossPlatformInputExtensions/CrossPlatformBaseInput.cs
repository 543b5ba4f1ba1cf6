/*
 * Routes the UI event system's raw-axis and button-down queries to CrossPlatformInputManager in
 * place of the built-in Input. Axes and buttons registered there can then drive UI navigation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
 

namespace Seldemex.CrossPlatformInputExtensions
{
    public class CrossPlatformBaseInput : BaseInput
    {
        public override float GetAxisRaw(string axisName)
        {
            return CrossPlatformInputManager.GetAxisRaw(axisName);
        }

        public override bool GetButtonDown(string buttonName)
        {
            return CrossPlatformInputManager.GetButtonDown(buttonName);
        }
    }
}
