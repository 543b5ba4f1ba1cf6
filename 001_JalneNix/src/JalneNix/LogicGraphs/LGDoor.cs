/*
 * Slides a door body between its starting position and that position plus openPositionDiff. The
 * amount is an open rate clamped to [0,1] that rises at speed per second while active and falls
 * while inactive. FixedUpdate moves the body through physics every step. When an interrupt
 * sequence is configured, InterruptSequenceApply drives the same rate frame by frame with unscaled
 * time and sends the logic object event itself. The starting position is captured lazily on the
 * first movement.
 */
using Cysharp.Threading.Tasks;
using Seldemex.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalneNix.LogicGraphs
{
    public class LGDoor : LogicObject
    {
        [SerializeField]
        private Rigidbody2D doorBody;

        [SerializeField]
        private float speed;

        [SerializeField]
        private Vector2 openPositionDiff;

        [SerializeField]
        private bool interruptSequenceOnActivate;
        
        [SerializeField]
        private bool interruptSequenceOnDeactivate;

        protected override bool InterruptSequenceOnActivate => interruptSequenceOnActivate;
        protected override bool InterruptSequenceOnDeactivate => interruptSequenceOnDeactivate;
        
        /// <summary>
        /// Manual events are paired with the interrupt flags because InterruptSequenceApply sends
        /// the logic object event itself when the door starts moving, which is inside the cutscene.
        /// </summary>
        protected override bool ManualLogicObjectEventOnActivate => InterruptSequenceOnActivate;
        protected override bool ManualLogicObjectEventOnDeactivate => InterruptSequenceOnDeactivate;

        protected override async UniTask InterruptSequenceApply()
        {
            SendLogicObjectEvent(false);

            // The clamp on OpenRate makes the rate land exactly on 1 or 0, so the loop ends once
            // the door reaches its target. For example, with speed 2 and 0.016 s frames, opening
            // takes about 32 frames.
            while (!Mathf.Approximately(OpenRate, IsActive ? 1.0f : 0.0f))
            {
                OpenRate += speed * (IsActive ? 1.0f : -1.0f) * Time.unscaledDeltaTime;

                if (!defaultPosition.HasValue)
                {
                    defaultPosition = doorBody.position;
                }

                // Sets the transform directly each frame instead of calling MovePosition, and
                // yields a frame between steps.
                doorBody.transform.position = Vector2.Lerp(defaultPosition.Value, OpenedPosition, OpenRate);
                await UniTask.Yield();
            }
                
        }

        private Vector2 OpenedPosition => defaultPosition.Value + openPositionDiff;

        private float OpenRate
        {
            get => openRate;
            set => openRate = Mathf.Clamp01(value);
        }
        private float openRate;

        private Vector2? defaultPosition = null;
        private bool delayState;

        protected override void OnActiveStateChanged(bool value)
        {
            base.OnActiveStateChanged(value);
            // Makes the next FixedUpdate skip its movement step once after any local state change.
            delayState = true;
        }

        private void FixedUpdate()
        {
            if (delayState)
            {
                delayState = false;
                return;
            }
            
            // For example, with speed 1 and a fixedDeltaTime of 0.02, going from fully closed to
            // fully open takes 50 physics steps.
            OpenRate += speed * (IsActive ? 1.0f : -1.0f) * Time.fixedDeltaTime;

            if (!defaultPosition.HasValue)
            {
                defaultPosition = doorBody.position;
            }
            
            doorBody.MovePosition(Vector2.Lerp(defaultPosition.Value, OpenedPosition, OpenRate));
        }
    }
}
