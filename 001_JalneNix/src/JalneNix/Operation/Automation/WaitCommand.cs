/*
 * Pauses the script for duration seconds and sets no input of its own meanwhile.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix.Operation.Automation
{
    [Serializable]
    public class WaitCommand : OperationCommand
    {
        [SerializeField] private float duration = 1;

        public override async UniTask Do(OperationPlaybackContext context)
        {
            await UniTask.Delay(TimeSpan.FromSeconds(duration));
        }
    }
}
