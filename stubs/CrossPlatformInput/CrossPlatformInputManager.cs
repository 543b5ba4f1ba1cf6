// Stand-in for UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager: hands on to legacy UnityEngine.Input.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static bool GetButton(string name) => Input.GetButton(name);
        public static bool GetButtonDown(string name) => Input.GetButtonDown(name);
        public static float GetAxisRaw(string name) => Input.GetAxisRaw(name);
    }
}
