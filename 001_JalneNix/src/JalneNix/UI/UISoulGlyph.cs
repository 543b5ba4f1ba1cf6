/*
 * Fades one glyph image in or out and eases it toward a target anchored position every frame. Init
 * sets the sprite on both the image and the particle system's emission shape. Show and Hide share
 * one cancellation source, so starting either one stops the fade that is still running. The
 * visible flag makes repeated calls in the same direction return at once instead of restarting the
 * fade.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Seldemex.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class UISoulGlyph : MonoBehaviour
    {
        [SerializeField] private Image glyphImage;
        [SerializeField] private ParticleSystem glyphParticleSystem;

        private bool visible = false;

        private bool initialState = true;

        /// <summary>
        /// Written by SetTargetPosition and read every frame by Update, which moves the glyph
        /// toward it.
        /// </summary>
        private Vector2 targetPosition = new();

        /// <summary>
        /// Owned by StartVisibilityOperation: it is replaced on every Show or Hide that gets past
        /// the visible check, and cancelled again in OnDestroy.
        /// </summary>
        private CancellationTokenSource cancelVisibility;

        public void Init(Sprite glyphSprite)
        {
            glyphImage.sprite = glyphSprite;
            var sh = glyphParticleSystem.shape;
            sh.sprite = glyphSprite;
        }

        public void SetTargetPosition(Vector2 anchoredPosition)
        {
            targetPosition = anchoredPosition;
        }

        private void Update()
        {
            var t = transform as RectTransform;
            // Moves part of the way toward the target each frame, with a factor of 0.3, so the
            // motion slows as the glyph nears the target.
            t.anchoredPosition = Math.ScaledLerp(t.anchoredPosition, targetPosition, 0.3f);
        }

        private CancellationToken StartVisibilityOperation()
        {
            // Cancelling the previous token stops a running fade at its next yield, so a Hide
            // cannot keep lowering alpha after a Show has begun.
            cancelVisibility?.Cancel();
            cancelVisibility = new CancellationTokenSource();
            return cancelVisibility.Token;
        }

        public async UniTaskVoid Show()
        {
            if (visible) return;
            visible = true;
            if (initialState)
            {
                initialState = false;
            }

            var ct = StartVisibilityOperation();


            var fadeSpeed = 2f;
            // At a speed of 2 the alpha rises from 0 to 1 in about 0.5 seconds of scaled time. The
            // loop can end a little short of 1, so the line after the loop sets 1 exactly.
            for (var t = 0f; t < 1f; t += Time.deltaTime * fadeSpeed)
            {
                SetImageFade(t);
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
            }

            SetImageFade(1f);
        }

        public async UniTaskVoid Hide()
        {
            if (!visible) return;
            visible = false;

            var ct = StartVisibilityOperation();

            // The particles use the glyph sprite as their shape (set in Init), so the glyph bursts
            // while the image fades.
            glyphParticleSystem.Play();

            // At a speed of -5 the fade from 1 to 0 takes about 0.2 seconds, faster than Show.
            var fadeSpeed = -5f;
            for (var t = 1f; t > 0f; t += Time.deltaTime * fadeSpeed)
            {
                SetImageFade(t);
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
            }

            SetImageFade(0f);
        }

        private void SetImageFade(float a)
        {
            var c = glyphImage.color;
            c.a = a;
            glyphImage.color = c;
        }

        private void OnDestroy()
        {
            cancelVisibility?.Cancel();
        }
    }
}
