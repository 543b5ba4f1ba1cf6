/*
 * Relays each performance of one serialized catch-all input action into a UniRx subject. Two
 * streams are built on that subject: one gives the control-scheme name of the device that produced
 * the input, the other gives the device itself, and each drops consecutive repeats. The action is
 * hooked up and enabled in OnEnable, disabled and unhooked in OnDisable, and disposed in
 * OnDestroy, so both streams emit only while the component is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UniRx;

namespace JalneNix.InputSystem
{
    public class InputControlSchemeSwitch : MonoBehaviour
    {
        [SerializeField] private InputAction anyInputAction;

        private readonly Subject<InputAction.CallbackContext> onAnyInputActionPerformed = new Subject<InputAction.CallbackContext>();

        private void OnEnable()
        {
            anyInputAction.performed += onAnyInputActionPerformed.OnNext;
            anyInputAction.Enable();
        }

        private void OnDisable()
        {
            anyInputAction.Disable();
            anyInputAction.performed -= onAnyInputActionPerformed.OnNext;
        }

        private void OnDestroy()
        {
            anyInputAction.Dispose();
        }

        /// <summary>
        /// schemeReference で定義されているスキーム名のいずれかに含まれているデバイスからのインプットのみを受け取り、その際使用されていたスキーム名を発行する。
        /// </summary>
        /// <param name="schemeReference">参照するスキーム</param>
        public IObservable<string> OnSchemeChanged(IInputActionCollection schemeReference)
        {
            // A device that no scheme supports yields null and is dropped before
            // DistinctUntilChanged. So input from keyboard, then an unknown device, then keyboard
            // again emits the keyboard scheme name once.
            return onAnyInputActionPerformed
                .Select(ctx => GetDeviceScheme(schemeReference, ctx.control.device))
                .Where(s => s != null)
                .DistinctUntilChanged();
        }

        /// <summary>
        /// インプットを受け取り、そのデバイスを発行する。
        /// </summary>
        public IObservable<InputDevice> OnDeviceChanged()
        {
            return onAnyInputActionPerformed
                .Select(ctx => ctx.control.device)
                .DistinctUntilChanged();
        }

        // デバイスが指定スキームのいずれかで定義されているデバイスなら、そのスキーム名を返す
        public string GetDeviceScheme(IInputActionCollection schemeReference, InputDevice device)
        {
            // Schemes are tried in the collection's order and the first one that supports the
            // device wins, so a device listed in several schemes maps to the earliest of them;
            // null means none matched.
            foreach (var controlScheme in schemeReference.controlSchemes)
            {
                if (controlScheme.SupportsDevice(device)) return controlScheme.name;
            }

            return null;
        }
    }
}
