/*
 * Slider contract with a settable volume, a setter that skips notification, and a change
 * observable.
 */
using System;

namespace JalneNix.UI.Skeu
{
    public interface ISlider
    {
        float Volume { get; set; }
        void SetVolumeWithoutNotification(float value);
        IObservable<float> OnValueChanged { get; }
    }
}
