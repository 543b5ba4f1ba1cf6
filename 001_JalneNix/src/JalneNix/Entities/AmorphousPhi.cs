/*
 * Drives a stacked body whose units slide along a shared pivot below a head. Depth values become a
 * vertical pivot offset by summing unit heights, and ElevateUnits moves the pivot toward that
 * offset frame by frame while camera impulses shake the view. Start links each unit back to this
 * component and, if bootOnStart is set, runs a sequence that raises the body, calls the head's
 * CloseAgo, then extends units one by one.
 */
#nullable enable

using System;
using System.Collections.Generic;
using Cinemachine;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix.Entities
{
    public class AmorphousPhi : MonoBehaviour
    {
        [SerializeField] private bool bootOnStart;

        [SerializeField]
        private Transform unitsPivot;

        [SerializeField] private AmorphousPhiHeadUnit head;

        [SerializeField] private CinemachineImpulseSource impulse;
        
        [SerializeField]
        private List<AmorphousPhiUnit> units;

        /// <summary>
        /// Vector3 is a struct, so y is changed on a copy and written back; assigning
        /// localPosition.y directly would not compile.
        /// </summary>
        private float unitPosition
        {
            get => unitsPivot.localPosition.y;
            set
            {
                var localPosition = unitsPivot.localPosition;
                localPosition.y = value;
                unitsPivot.localPosition = localPosition;
            }
        }

        /// <summary>
        /// Negative depth scales the head height, so -0.5 with head height 4 gives -2. Positive
        /// depth is clamped to the unit count, whole units are summed and the fraction takes part
        /// of the next one: heights 2 and 3 at depth 1.5 give 2 + 3 × 0.5 = 3.5, and any depth of 2
        /// or more gives 5.
        /// </summary>
        public float DepthToPosition(float depth)
        {
            if (depth < 0f)
            {
                return head.Height * depth;
            }

            depth = Mathf.Min(depth, units.Count);
            var integerDepth = Mathf.FloorToInt(depth);
            var decimalDepth = depth - integerDepth;
            
            var position = 0f;
            for (var i = 0; i < integerDepth; i++)
            {
                position += units[i].Height;
            }

            // Reached when depth was clamped to the unit count, where there is no next unit to
            // index.
            if (integerDepth >= units.Count)
                return position;
            
            return position + (units[integerDepth].Height * decimalDepth);
        }

        private void Start()
        {
            InitializeUnits();
            if (bootOnStart)
            {
                Debug.Log("Call");
                // Fire-and-forget, so Start returns at once and the sequence runs over later
                // frames.
                BootSequence().Forget();
                Debug.Log("After forget");
            }
        }

        private void InitializeUnits()
        {
            foreach (var unit in units)
            {
                unit.InitializeUnit(this);
            }
        }

        public void NotifyUnitDestroyed(AmorphousPhiUnit unit)
        {
            if(units.Contains(unit))
                units.Remove(unit);
            else
                Debug.Log("The unit is not registered.");
        }

        private async UniTask BootSequence()
        {
            try
            {
                Debug.Log("Called");

                await UniTask.Delay(5000);

                Debug.Log("Delayed");

                await ElevateUnits(0f, 1f);

                await UniTask.Delay(2000);

                await head.CloseAgo(0.2f);

                impulse.GenerateImpulse();
                
                await UniTask.Delay(1000);
                
                // units.Count is re-read each pass, so units removed through NotifyUnitDestroyed
                // during an await shorten the loop.
                for (var i = 0; i < units.Count; i++)
                {
                    await ElevateUnits(1 + i, 5f);
                    await UniTask.Delay(500);
                }

                Debug.Log("Completed");
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Moves the pivot by speed × deltaTime per frame with a light impulse each frame, stopping
        /// once the position reaches or passes the target, then gives one full impulse; if no
        /// movement is needed, only that final impulse fires.
        /// </summary>
        private async UniTask ElevateUnits(float targetDepth, float speed)
        {
            var targetPosition = DepthToPosition(targetDepth);
            if (targetPosition != unitPosition)
            {
                if (targetPosition > unitPosition)
                {
                    while (targetPosition > unitPosition)
                    {
                        impulse.GenerateImpulse(Vector3.one * 0.03f);
                        unitPosition += speed * Time.deltaTime;
                        await UniTask.DelayFrame(1);
                    }
                }
                else
                {
                    while (targetPosition < unitPosition)
                    {
                        impulse.GenerateImpulse(Vector3.one * 0.03f);
                        unitPosition -= speed * Time.deltaTime;
                        await UniTask.DelayFrame(1);
                    }
                }
            }
            impulse.GenerateImpulse();

        }
    }
}
