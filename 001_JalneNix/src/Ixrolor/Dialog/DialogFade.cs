using System;
using UnityEngine;
using UnityEngine.UI;

namespace Ixrolor.Dialog
{
    /// <summary>
    /// A full-screen cover: In raises its alpha to 1 (dark), Out lowers it to 0, over unscaled
    /// seconds. Ticked by DialogModule. Starting a fade finishes the one running (its callback
    /// runs at once). Without a target only the timing and callbacks happen.
    /// </summary>
    [Serializable]
    public class DialogFade
    {
        [SerializeField] private Graphic target;

        private float value;
        private float from;
        private float to;
        private float duration;
        private float elapsed;
        private Action onDone;
        private bool running;

        public void In(float duration, Action onDone)
        {
            Begin(1f, duration, onDone);
        }

        public void Out(float duration, Action onDone)
        {
            Begin(0f, duration, onDone);
        }

        private void Begin(float to, float duration, Action onDone)
        {
            if (running)
            {
                running = false;
                this.onDone?.Invoke();
            }

            from = value;
            this.to = to;
            this.duration = duration;
            this.onDone = onDone;
            elapsed = 0f;
            running = true;
        }

        internal void Tick(float deltaTime)
        {
            if (!running) return;

            elapsed += deltaTime;
            var t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            value = Mathf.Lerp(from, to, t);
            if (target)
            {
                var color = target.color;
                color.a = value;
                target.color = color;
            }

            if (t < 1f) return;

            running = false;
            var callback = onDone;
            onDone = null;
            callback?.Invoke();
        }
    }
}
