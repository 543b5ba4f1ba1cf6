/*
 * Teleports the player's default body in one of three ways: to a fixed position, to a resolved
 * anchor's position, or by an offset.
 */
using Ixrolor;
using System;
using JalneNix.Operation;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "プレイヤー瞬間移動")]
    public class MovePlayerPosition : EventCommand
    {
        [SerializeField] private MovePlayerPositionCommandType movementType;
        [SerializeField] private Vector2 position;
        [SerializeField] private ExposedReference<Transform> anchor;


        private PlayerSystem playerSystem;
        /// <summary>
        /// Fetched from SubsystemManager on first use and then cached on this command instance.
        /// </summary>
        protected PlayerSystem PlayerSystem
        {
            get
            {
                if (playerSystem == null)
                {
                    playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
                }

                return playerSystem;
            }
        }

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var playerBodyGo = PlayerSystem.CurrentPlayerSubject.DefaultBody.GetGameObject();
            switch (movementType)
            {
                case MovePlayerPositionCommandType.AbsolutePosition:
                    // The Vector2 widens with z set to 0, so this also resets the body's depth.
                    playerBodyGo.transform.position = position;
                    break;
                case MovePlayerPositionCommandType.AbsoluteAnchor:
                    // The anchor is resolved through the context's reference resolver, and its
                    // full 3D position is copied.
                    playerBodyGo.transform.position = anchor.Resolve(context.ReferenceResolver).position;
                    break;
                case MovePlayerPositionCommandType.RelativePosition:
                    // Only x and y change: a body at (3, 4, z) with a position of (1, -2) ends at
                    // (4, 2, z).
                    playerBodyGo.transform.position += (Vector3)position;
                    break;
                default:
                    // An unknown movement type throws before the handle is completed.
                    throw new ArgumentOutOfRangeException();
            }

            handle.Complete();
        }
    }
}
