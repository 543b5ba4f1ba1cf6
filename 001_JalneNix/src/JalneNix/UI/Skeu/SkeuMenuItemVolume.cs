/*
 * A menu item that holds a volume between 0 and 1. Left and right input change it by a fixed step,
 * while up and down still move between items. Each real change updates a fill image, raises a
 * serialized UnityEvent and an observable, and posts a Wwise event on this object.
 */
using System;
using UnityEngine;
using Skeu;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UniRx;
using JalneNix.UI.Skeu;

namespace JalneNix.UI.Skeu
{
    public class SkeuMenuItemVolume : SkeuMenuItem, ISlider
    {
        [SerializeField]
        private float step = 0.1f;

        [SerializeField]
        private Image volumeIndicator;

        [SerializeField]
        private OnValueChangedUnityEvent onValueChanged;

        private Subject<float> onValueChangedSubject = new Subject<float>();
        private float volume;

        [SerializeField]
        AK.Wwise.Event evChangeValue;

        public IObservable<float> OnValueChanged => onValueChangedSubject;

        public float Volume
        {
            get => volume;
            set
            {
                value = Mathf.Clamp01(value);

                // Clamping comes before the comparison, so pushing past a limit changes nothing:
                // at 1.0, Right clamps 1.1 back to 1.0 and raises no event or sound. With step
                // 0.1, 0.95 goes to 1.0.
                if (volume != value)
                {
                    volume = value;
                    volumeIndicator.fillAmount = value;
                    onValueChanged.Invoke(value);
                    onValueChangedSubject.OnNext(value);
                    evChangeValue.Post(gameObject);

                }
            }
        }

        [Serializable]
        public class OnValueChangedUnityEvent : UnityEvent<float> { }

        protected override void Start()
        {
            base.Start();
            // The indicator is synced here because a value set through
            // SetVolumeWithoutNotification does not touch it.
            volumeIndicator.fillAmount = Volume;
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (eventData.moveDir == MoveDirection.Down || eventData.moveDir == MoveDirection.Up)
            {
                base.OnMove(eventData);
            }
            else
            {
                if (eventData.moveDir == MoveDirection.Left)
                {
                    Volume -= step;
                }
                else if (eventData.moveDir == MoveDirection.Right)
                {
                    Volume += step;
                }
            }
        }

        /// <summary>
        /// Stores a clamped value without updating the indicator, events or sound, for loading a
        /// saved setting without feedback.
        /// </summary>
        public void SetVolumeWithoutNotification(float value)
        {
            value = Mathf.Clamp01(value);
            volume = value;
        }
    }
}
