/*
 * Polls the generated input actions each frame, folds button and move values into one reused
 * OperationInput, and publishes it on InputMain while active. It also follows the last used device
 * through the scheme switch. The device's scheme sets InputSource, and the scheme name is kept so
 * GetPhysicalKeySprite can render bindings for that device. Activate and Deactivate gate only the
 * polling and publishing, not the input actions themselves.
 */
using System;
using JalneNix.InputSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UniRx;
using TMPro;

namespace JalneNix.Operation
{
    public class InputReceiver : MonoBehaviour
    {
        [SerializeField]
        private InputControlSchemeSwitch schemeSwitch;

        [SerializeField] private TMP_SpriteAsset spriteAsset;

        [SerializeField] private string JumpButtonName;
        [SerializeField] private string Act1ButtonName;
        [SerializeField] private string Act2ButtonName;
        [SerializeField] private string Act3ButtonName;
        [SerializeField] private string PauseButtonName;

        [SerializeField] private string HorizontalAxisName;
        [SerializeField] private string VerticalAxisName;
        
        /// <summary>
        /// Fires after each distinct device change, once InputSource and currentScheme have been
        /// updated.
        /// </summary>
        private readonly Subject<Unit> onDeviceChanged = new Subject<Unit>();
        public IObservable<Unit> OnDeviceChanged => onDeviceChanged;
        
        private readonly Subject<OperationInput> _InputMain = new Subject<OperationInput>();

        public InputSourceType InputSource { get; private set; } = InputSourceType.Gamepad;

        /// <summary>
        /// One instance is mutated and published every frame, so a subscriber must copy it, for
        /// example with CopyTo, to keep a snapshot.
        /// </summary>
        private OperationInput OperationInputPool = new OperationInput();

        public IObservable<OperationInput> InputMain => _InputMain;

        private JalneNixInputActions inputActions;
        private bool isActive = true;

        //InputSchemeSwitcherで取得したデバイスからキーボードかゲームパッド（など）を判定するための文字列
        private string currentScheme;

        /// <summary>
        /// InputReceiverを有効化する。
        /// </summary>
        public void Activate()
        {
            isActive = true;
        }

        /// <summary>
        /// InputReceiverを無効化する。
        /// </summary>
        public void Deactivate()
        {
            isActive = false;
        }

        private void Awake()
        {
            inputActions = new JalneNixInputActions();

            // The subscription lives as long as this component through AddTo. A device in no
            // scheme sets currentScheme to null and leaves InputSource at its previous value.
            schemeSwitch.OnDeviceChanged().Subscribe(device =>
            {
                currentScheme = schemeSwitch.GetDeviceScheme(inputActions, device);

                switch (currentScheme)
                {
                    // These strings must match the scheme names defined in JalneNixInputActions.
                    case "Gamepad":
                        InputSource = InputSourceType.Gamepad;
                        break;
                    case "Keyboard":
                        InputSource = InputSourceType.Keyboard;
                        break;
                }

                onDeviceChanged.OnNext(Unit.Default);
            }).AddTo(this);
        }

        void OnEnable()
        {
            inputActions.Enable();
        }

        void OnDisable()
        {
            inputActions.Disable();
        }

        void OnDestroy()
        {
            inputActions.Dispose();
        }

        void Update()
        {
            UpdateInput();
        }

        private void UpdateInput()
        {
            // While deactivated, nothing is read and the pooled buttons keep their last state. A
            // button pressed during that time and still held therefore reports ButtonDown on
            // reactivation.
            if (!isActive) return;

            var move = inputActions.Player.Move.ReadValue<Vector2>();
            
            // A button counts as pressed only above 0.5, so a trigger pulled exactly halfway reads
            // as released; the axes pass through unchanged.
            OperationInputPool.UpdateInput(
                inputActions.Player.Jump.ReadValue<float>() > 0.5f,
                inputActions.Player.Act1.ReadValue<float>() > 0.5f,
                inputActions.Player.Act2.ReadValue<float>() > 0.5f,
                inputActions.Player.Act3.ReadValue<float>() > 0.5f,
                inputActions.Player.Pause.ReadValue<float>() > 0.5f,
                move.x,
                move.y
                );

            _InputMain.OnNext(OperationInputPool);
        }

        /// <summary>
        /// Act keys 1 to 3 map to display letters; any other key gives ??.
        /// </summary>
        public static string GetActButtonName(int i)
        {
            switch (i)
            {
                case 1: return "B";
                case 2: return "A";
                case 3: return "R";
            }

            return "??";
        }

        /// <summary>
        /// Unlike GetActButtonName, an unknown key throws here instead of returning a placeholder.
        /// </summary>
        public static KeyId GetActButtonId(int i)
        {
            switch (i)
            {
                case 1: return KeyId.Act1;
                case 2: return KeyId.Act2;
                case 3: return KeyId.Act3;
            }

            throw new System.ArgumentOutOfRangeException();
        }

        private InputAction GetActionFromKeyId(KeyId id)
        {
            switch (id)
            {
                case KeyId.Jump:
                    return inputActions.Player.Jump;
                case KeyId.Act1:
                    return inputActions.Player.Act1;
                case KeyId.Act2:
                    return inputActions.Player.Act2;
                case KeyId.Act3:
                    return inputActions.Player.Act3;
                case KeyId.Pause:
                    return inputActions.Player.Pause;
                // Both axes resolve to the same Move action, so their sprites come from the same
                // bindings.
                case KeyId.Horizontal:
                    return inputActions.Player.Move;
                case KeyId.Vertical:
                    return inputActions.Player.Move;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(id), id, null);
            }
        }

        /// <summary>
        /// currentScheme stays null until a device in a known scheme has been used.
        /// </summary>
        public string GetPhysicalKeySprite(KeyId id)
        {
            return InputBindingSpriteUtility.GetSpriteEmbeddedText(
                GetActionFromKeyId(id), 
                spriteAsset.spriteCharacterTable,
                currentScheme);
        }

    }
}
