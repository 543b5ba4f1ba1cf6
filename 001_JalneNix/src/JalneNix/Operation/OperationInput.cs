/*
 * Holds one update of player input: two axes plus five buttons, each tracking held,
 * pressed-this-update and released-this-update flags. Callers feed raw states once per update
 * through an UpdateInput overload, and each button struct derives its edges by comparing with its
 * previous state. The buttons are exposed by ref so callers can neutralize or disable a single
 * button in place.
 */
using System;

namespace JalneNix.Operation
{
    public class OperationInput
    {
        public static readonly OperationInput Plain = new OperationInput();

        private OperationInputButton b_jump;
        private OperationInputButton b_act1;
        private OperationInputButton b_act2;
        private OperationInputButton b_act3;
        private OperationInputButton b_pause;

        /// <summary>
        /// Returned by ref because OperationInputButton is a struct: on a copy, Neutralize or
        /// DisableButton would have no effect.
        /// </summary>
        public ref OperationInputButton Jump => ref b_jump;
        public ref OperationInputButton Act1 => ref b_act1;
        public ref OperationInputButton Act2 => ref b_act2;
        public ref OperationInputButton Act3 => ref b_act3;
        public ref OperationInputButton Pause => ref b_pause;

        public float HorizontalAxis { get; private set; }
        public float VerticalAxis { get; private set; }

        public void UpdateInput(bool jump, bool act1, bool act2, bool act3, bool pause, float horizontalAxis, float verticalAxis)
        {
            b_jump.UpdateButton(jump);
            b_act1.UpdateButton(act1);
            b_act2.UpdateButton(act2);
            b_act3.UpdateButton(act3);
            b_pause.UpdateButton(pause);

            HorizontalAxis = horizontalAxis;
            VerticalAxis = verticalAxis;
        }
        /// <summary>
        /// This overload always treats Pause as released.
        /// </summary>
        public void UpdateInput(bool jump, bool act1, bool act2, bool act3, float horizontalAxis, float verticalAxis)
        {
            UpdateInput(jump, act1,act2,act3,false,horizontalAxis,verticalAxis);
        }

        public void UpdateInput(InputState state)
        {
            b_jump.UpdateButton(state.Jump);
            b_act1.UpdateButton(state.Act1);
            b_act2.UpdateButton(state.Act2);
            b_act3.UpdateButton(state.Act3);
            b_pause.UpdateButton(state.Pause);

            HorizontalAxis = state.Horizontal;
            VerticalAxis = state.Vertical;
        }

        public void Neutralize()
        {
            b_jump.Neutralize();
            b_act1.Neutralize();
            b_act2.Neutralize();
            b_act3.Neutralize();
            b_pause.Neutralize();

            HorizontalAxis = 0;
            VerticalAxis = 0;
        }
        
        /// <summary>
        /// Keys 1 to 3 map to Act1 to Act3, matching InputReceiver.GetActButtonId; anything else
        /// throws.
        /// </summary>
        public ref OperationInputButton GetActButton(int i)
        {
            switch (i)
            {
                case 1: return ref GetActButton(ActButtonType.Act1);
                case 2: return ref GetActButton(ActButtonType.Act2);
                case 3: return ref GetActButton(ActButtonType.Act3);
            }
            
            throw new ArgumentOutOfRangeException(nameof(i), i, null);
        }
        
        public ref OperationInputButton GetActButton(ActButtonType actButtonType)
        {
            switch (actButtonType)
            {
                case ActButtonType.Act1: return ref b_act1;
                case ActButtonType.Act2: return ref b_act2;
                case ActButtonType.Act3: return ref b_act3;
            }
            
            throw new ArgumentOutOfRangeException(nameof(actButtonType), actButtonType, null);
        }

        /// <summary>
        /// Buttons are structs, so the target gets independent copies of every flag, including the
        /// neutralize and disable state.
        /// </summary>
        public void CopyTo(OperationInput other)
        {
            other.b_jump = b_jump;
            other.b_act1 = b_act1;
            other.b_act2 = b_act2;
            other.b_act3 = b_act3;
            other.b_pause = b_pause;

            other.HorizontalAxis = HorizontalAxis;
            other.VerticalAxis = VerticalAxis;
        }

        public struct OperationInputButton
        {
            public bool Button
            {
                get
                {
                    // A neutralized or disabled button reads as not held and reports no edges,
                    // whatever its stored state.
                    if (isNeutralized || isDisabled) return false;
                    return button;
                }
            }

            public bool ButtonDown
            {
                get
                {
                    if (isNeutralized || isDisabled) return false;
                    return buttonDown;
                }
            }

            public bool ButtonUp
            {
                get
                {
                    if (isNeutralized || isDisabled) return false;
                    return buttonUp;
                }
            }

            private bool button, buttonDown, buttonUp;

            /// <summary>
            /// Set by DisableButton and cleared by the next UpdateButton that does not consume a
            /// neutralize, so it mutes the button only until that update.
            /// </summary>
            private bool isDisabled;

            private bool isNeutralized;

            /// <summary>
            /// 次に<see cref="UpdateButton"/>が操作されるまで入力を無効化します。<see cref="UpdateButton"/>が操作された際、押下状態が記録されていた場合は状態の解釈が開始されます。
            /// </summary>
            public void Neutralize()
            {
                isNeutralized = true;
            }

            public void UpdateButton(bool button)
            {
                // Consuming a neutralize discards this update's sample: edges are cleared and the
                // stored held state is kept. A button held since before Neutralize therefore
                // produces no ButtonDown afterwards, only a ButtonUp when released.
                if (isNeutralized)
                {
                    isNeutralized = false;
                    buttonDown = false;
                    buttonUp = false;
                    return;
                }

                isDisabled = false;

                // Edges come from the previous sample: false then true sets ButtonDown, true then
                // false sets ButtonUp, and an unchanged state clears both, so each edge lasts
                // exactly one update.
                if (this.button && !button)
                {
                    buttonDown = false;
                    buttonUp = true;
                }
                else if (!this.button & button)
                {
                    buttonDown = true;
                    buttonUp = false;
                }
                else
                {
                    buttonDown = false;
                    buttonUp = false;
                }

                this.button = button;
            }

            public void DisableButton()
            {
                isDisabled = true;
            }
        }
    }
}
