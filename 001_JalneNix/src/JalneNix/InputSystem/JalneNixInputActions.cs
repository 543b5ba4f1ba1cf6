/*
 * Builds an input action asset in the constructor and exposes it through the
 * IInputActionCollection members, each of which forwards straight to that asset, plus a Player
 * view over the six stored actions. The constructor creates the asset, adds one map with its
 * actions and bindings, then adds the two control schemes; callers then Enable the collection and
 * read actions through Player. Dispose destroys the asset that every forwarding member reaches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

/// <summary>
/// Wrapper over the game's input actions in the shape the Input System generates, with the asset
/// built in code: map "Player" (Move = arrows, Jump = Z, Act1 = X, Act2 = C, Act3 = V,
/// Pause = Escape) and the control schemes "Keyboard" and "Gamepad".
/// </summary>
public class JalneNixInputActions : IInputActionCollection, IDisposable
{
    /// <summary>
    /// Every binding added here carries this group, which matches the Keyboard scheme's name, so a
    /// binding mask for that group keeps all of them.
    /// </summary>
    private const string KeyboardGroup = "Keyboard";

    public InputActionAsset asset { get; }

    private readonly InputAction m_Player_Move;
    private readonly InputAction m_Player_Jump;
    private readonly InputAction m_Player_Act1;
    private readonly InputAction m_Player_Act2;
    private readonly InputAction m_Player_Act3;
    private readonly InputAction m_Player_Pause;

    public JalneNixInputActions()
    {
        // The asset exists only in memory and belongs to no scene or asset file; Dispose is where
        // it is destroyed.
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        var map = new InputActionMap("Player");
        asset.AddActionMap(map);
        // A Value action with a 2DVector composite: each held arrow adds its direction, and the
        // composite's default mode normalizes the result, so Up and Right held together read about
        // (0.71, 0.71).
        m_Player_Move = map.AddAction("Move", InputActionType.Value);
        m_Player_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/upArrow", KeyboardGroup)
            .With("Down", "<Keyboard>/downArrow", KeyboardGroup)
            .With("Left", "<Keyboard>/leftArrow", KeyboardGroup)
            .With("Right", "<Keyboard>/rightArrow", KeyboardGroup);
        // The groups argument has to be named, because the next positional parameter after the
        // binding path is interactions.
        m_Player_Jump = map.AddAction("Jump", InputActionType.Button, "<Keyboard>/z", groups: KeyboardGroup);
        m_Player_Act1 = map.AddAction("Act1", InputActionType.Button, "<Keyboard>/x", groups: KeyboardGroup);
        m_Player_Act2 = map.AddAction("Act2", InputActionType.Button, "<Keyboard>/c", groups: KeyboardGroup);
        m_Player_Act3 = map.AddAction("Act3", InputActionType.Button, "<Keyboard>/v", groups: KeyboardGroup);
        m_Player_Pause = map.AddAction("Pause", InputActionType.Button, "<Keyboard>/escape", groups: KeyboardGroup);

        // WithRequiredDevice makes a scheme usable only when a device of that type is present.
        asset.AddControlScheme("Keyboard").WithRequiredDevice("<Keyboard>");
        asset.AddControlScheme("Gamepad").WithRequiredDevice("<Gamepad>");
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// A mask set on the asset applies to every map and action in it.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    /// <summary>
    /// Null lets the actions bind to any device; a set value limits them to those devices.
    /// </summary>
    public ReadOnlyArray<InputDevice>? devices
    {
        get => asset.devices;
        set => asset.devices = value;
    }

    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

    public bool Contains(InputAction action) => asset.Contains(action);

    public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Enable() => asset.Enable();

    public void Disable() => asset.Disable();

    /// <summary>
    /// Returns a new struct on each call; it holds only the wrapper reference, so every copy reads
    /// the same action objects.
    /// </summary>
    public PlayerActions Player => new PlayerActions(this);

    public struct PlayerActions
    {
        private readonly JalneNixInputActions m_Wrapper;

        public PlayerActions(JalneNixInputActions wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction Move => m_Wrapper.m_Player_Move;
        public InputAction Jump => m_Wrapper.m_Player_Jump;
        public InputAction Act1 => m_Wrapper.m_Player_Act1;
        public InputAction Act2 => m_Wrapper.m_Player_Act2;
        public InputAction Act3 => m_Wrapper.m_Player_Act3;
        public InputAction Pause => m_Wrapper.m_Player_Pause;
    }
}
