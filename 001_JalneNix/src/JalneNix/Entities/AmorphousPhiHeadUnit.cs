/*
 * Moves two parts of the head apart or together symmetrically around its pivot, starting fully
 * open and closing along a curve when CloseAgo is awaited.
 */
#nullable enable

using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix.Entities
{
    public class AmorphousPhiHeadUnit : MonoBehaviour
    {
        [SerializeField]
        private float height;

        [SerializeField]
        private float agoRange;
        
        [SerializeField]
        private Transform agoBitePosition;

        [SerializeField]
        private Transform agoTop;

        [SerializeField]
        private Transform agoBottom;

        [SerializeField]
        private AnimationCurve closeCurve;

        private float agoOpenRate;
        private float AgoOpenRate
        {
            get => agoOpenRate;
            set
            {
                agoOpenRate = value;
                // Open rate 1 with agoRange 0.5 puts agoTop at y 0.5 and agoBottom at y -0.5; rate
                // 0 brings both to the pivot.
                agoTop.localPosition = Vector2.up * (agoOpenRate * agoRange);
                agoBottom.localPosition = Vector2.down * (agoOpenRate * agoRange);
            }
        }

        public float Height => height;

        public async UniTask CloseAgo(float duration)
        {
            var startTime = Time.time;
            while (Time.time < startTime + duration)
            {
                // The curve is sampled at elapsed time over duration, running from 0 toward 1; a
                // duration of 0 or less skips the loop and snaps straight to closed.
                AgoOpenRate = closeCurve.Evaluate((Time.time - startTime) / duration);
                await UniTask.DelayFrame(1);
            }

            AgoOpenRate = 0f;
        }

        private void Start()
        {
            AgoOpenRate = 1f;
        }
    }
}
