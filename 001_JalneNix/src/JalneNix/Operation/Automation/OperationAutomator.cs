/*
 * A component that plays its serialized script on a given target, one playback at a time. A fresh
 * OperationPlayer is built for each call because a player can only play once.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix.Operation.Automation
{
    public class OperationAutomator : MonoBehaviour
    {
        [SerializeField] [OperationCommands("commands")]
        private OperationScript script;

        [SerializeField] private PositionMode positionMode;

        public bool IsPlaying { get; private set; }

        public async UniTask Play(IOperatable target)
        {
            if (IsPlaying)
                throw new InvalidOperationException();

            IsPlaying = true;

            // Sets the origin for script coordinates: this object's position, the world origin, or
            // the target's position at start.
            var origin = positionMode switch
            {
                PositionMode.Local => (Vector2)transform.position,
                PositionMode.World => Vector2.zero,
                PositionMode.Operatable => target.Position,
                _ => throw new ArgumentOutOfRangeException()
            };

            var player = new OperationPlayer(script, target, origin);

            try
            {
                await player.Play();
            }
            finally
            {
                // Cleared even when playback throws, so the automator can be played again.
                IsPlaying = false;
            }
        }
    }
}
