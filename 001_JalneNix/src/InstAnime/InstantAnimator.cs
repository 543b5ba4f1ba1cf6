using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace InstAnime
{
    /// <summary>
    /// Animates a value through a setter, one step per frame. Starting an animation cancels the
    /// running one; a cancelled animation stops where it is and completes quietly.
    /// </summary>
    public sealed class InstantAnimator<T> : IDisposable
    {
        private readonly Action<T> setter;
        private readonly IValueAnimator<T> valueAnimator;
        private int version;
        private bool disposed;

        public InstantAnimator(Action<T> setter)
        {
            this.setter = setter ?? throw new ArgumentNullException(nameof(setter));
            valueAnimator = FloatAnimator.Instance as IValueAnimator<T>
                            ?? throw new NotSupportedException($"InstantAnimator does not support {typeof(T)}.");
        }

        /// <summary>
        /// Sets from now, then each frame the eased value for the time passed, ending on to after
        /// duration seconds of the given clock.
        /// </summary>
        public async UniTask AnimateAsync<TEaser>(T from, T to, float duration = 1f,
            UpdateMode updateMode = UpdateMode.Scaled) where TEaser : IEaser, new()
        {
            CancelCurrentAnimation();
            if (disposed) return;

            var id = version;
            var easer = new TEaser();
            var elapsed = 0f;
            setter(duration > 0f ? from : to);
            while (elapsed < duration)
            {
                await UniTask.Yield();
                if (id != version) return;

                elapsed += updateMode == UpdateMode.Scaled ? Time.deltaTime : Time.unscaledDeltaTime;
                setter(valueAnimator.Lerp(from, to, easer.Ease(Mathf.Clamp01(elapsed / duration))));
            }
        }

        public void CancelCurrentAnimation()
        {
            version++;
        }

        public void Dispose()
        {
            disposed = true;
            CancelCurrentAnimation();
        }

        private sealed class FloatAnimator : IValueAnimator<float>
        {
            public static readonly FloatAnimator Instance = new FloatAnimator();

            public float Lerp(float from, float to, float t)
            {
                return from + (to - from) * t;
            }
        }
    }
}
