// Stand-in for UnityEngine.EventSystems BaseInput, BaseInputModule and StandaloneInputModule (keyboard navigation, submit, cancel).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// What input modules read; by default the legacy Input (the stand-in keyboard).
    /// </summary>
    public class BaseInput : UIBehaviour
    {
        public virtual float GetAxisRaw(string axisName)
        {
            return Input.GetAxisRaw(axisName);
        }

        public virtual bool GetButtonDown(string buttonName)
        {
            return Input.GetButtonDown(buttonName);
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        private BaseInput m_InputOverride;
        private BaseInput m_DefaultInput;
        private AxisEventData m_AxisEventData;
        private BaseEventData m_BaseEventData;

        protected EventSystem eventSystem => GetComponent<EventSystem>();

        /// <summary>
        /// The override when set, else a BaseInput on this object (added when missing).
        /// </summary>
        public BaseInput input
        {
            get
            {
                if (m_InputOverride != null)
                    return m_InputOverride;
                if (m_DefaultInput == null)
                {
                    foreach (var candidate in GetComponents<BaseInput>())
                    {
                        // Only a plain BaseInput, not a derived one meant as an override.
                        if (candidate != null && candidate.GetType() == typeof(BaseInput))
                        {
                            m_DefaultInput = candidate;
                            break;
                        }
                    }

                    if (m_DefaultInput == null)
                        m_DefaultInput = gameObject.AddComponent<BaseInput>();
                }

                return m_DefaultInput;
            }
        }

        public BaseInput inputOverride
        {
            get => m_InputOverride;
            set => m_InputOverride = value;
        }

        public abstract void Process();

        public virtual bool IsModuleSupported()
        {
            return true;
        }

        public virtual bool ShouldActivateModule()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        public virtual void ActivateModule()
        {
        }

        public virtual void DeactivateModule()
        {
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            m_BaseEventData ??= new BaseEventData(eventSystem);
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            m_AxisEventData ??= new AxisEventData(eventSystem);
            m_AxisEventData.Reset();
            m_AxisEventData.moveVector = new Vector2(x, y);
            m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return m_AxisEventData;
        }

        /// <summary>
        /// None inside the dead zone; otherwise the dominant axis decides, vertical on a tie.
        /// </summary>
        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
        {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone)
                return MoveDirection.None;
            if (Mathf.Abs(x) > Mathf.Abs(y))
                return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }
    }

    /// <summary>
    /// Keyboard part of Unity's standalone module: each frame sends a move from the
    /// Horizontal/Vertical axes with key repeat, then (if not used) Submit/Cancel, to the selected
    /// object. No pointer or touch input.
    /// </summary>
    public class StandaloneInputModule : BaseInputModule
    {
        /// <summary>
        /// This module does not override ShouldActivateModule, ActivateModule or DeactivateModule,
        /// so it wants activation whenever it is enabled and active, selects nothing on activation
        /// and keeps the selection on deactivation; Unity's waits for input or forceModuleActive,
        /// selects firstSelectedGameObject and clears the selection.
        /// </summary>
        [SerializeField] private string m_HorizontalAxis = "Horizontal";
        [SerializeField] private string m_VerticalAxis = "Vertical";
        [SerializeField] private string m_SubmitButton = "Submit";
        [SerializeField] private string m_CancelButton = "Cancel";
        [SerializeField] private float m_InputActionsPerSecond = 10;
        [SerializeField] private float m_RepeatDelay = 0.5f;

        private float m_PrevActionTime;
        private Vector2 m_LastMoveVector;
        private int m_ConsecutiveMoveCount;

        /// <summary>
        /// Unlike Unity, no focus check, update-selected event or sendNavigationEvents switch comes
        /// before the move and submit steps.
        /// </summary>
        public override void Process()
        {
            var usedEvent = SendMoveEventToSelectedObject();
            if (!usedEvent)
                SendSubmitEventToSelectedObject();
        }

        protected bool SendSubmitEventToSelectedObject()
        {
            // The selection is read once, so if a Submit handler changes it, Cancel still goes to
            // the old object; Unity reads currentSelectedGameObject again for each.
            var selected = eventSystem.currentSelectedGameObject;
            if (selected == null)
                return false;
            var data = GetBaseEventData();
            if (input.GetButtonDown(m_SubmitButton))
                ExecuteEvents.Execute(selected, data, ExecuteEvents.submitHandler);
            if (input.GetButtonDown(m_CancelButton))
                ExecuteEvents.Execute(selected, data, ExecuteEvents.cancelHandler);
            return data.used;
        }

        /// <summary>
        /// A new key press moves at once; a held key moves again after the repeat delay, then at
        /// the repeat rate; a change of direction uses the repeat rate.
        /// </summary>
        protected bool SendMoveEventToSelectedObject()
        {
            var time = Time.unscaledTime;
            var movement = GetRawMoveVector();
            if (Mathf.Approximately(movement.x, 0f) && Mathf.Approximately(movement.y, 0f))
            {
                m_ConsecutiveMoveCount = 0;
                return false;
            }

            var allow = input.GetButtonDown(m_HorizontalAxis) || input.GetButtonDown(m_VerticalAxis);
            var similarDir = Vector2.Dot(movement, m_LastMoveVector) > 0;
            if (!allow)
            {
                if (similarDir && m_ConsecutiveMoveCount == 1)
                    allow = time > m_PrevActionTime + m_RepeatDelay;
                else
                    allow = time > m_PrevActionTime + 1f / m_InputActionsPerSecond;
            }

            if (!allow)
                return false;

            var axisEventData = GetAxisEventData(movement.x, movement.y, 0.6f);
            if (axisEventData.moveDir != MoveDirection.None)
            {
                var selected = eventSystem.currentSelectedGameObject;
                if (selected != null)
                    ExecuteEvents.Execute(selected, axisEventData, ExecuteEvents.moveHandler);
                if (!similarDir)
                    m_ConsecutiveMoveCount = 0;
                m_ConsecutiveMoveCount++;
                m_PrevActionTime = time;
                m_LastMoveVector = movement;
            }
            else
            {
                m_ConsecutiveMoveCount = 0;
            }

            return axisEventData.used;
        }

        private Vector2 GetRawMoveVector()
        {
            var move = new Vector2(input.GetAxisRaw(m_HorizontalAxis), input.GetAxisRaw(m_VerticalAxis));
            if (input.GetButtonDown(m_HorizontalAxis))
                move.x = move.x < 0 ? -1f : move.x > 0 ? 1f : 0f;
            if (input.GetButtonDown(m_VerticalAxis))
                move.y = move.y < 0 ? -1f : move.y > 0 ? 1f : 0f;
            return move;
        }
    }
}
