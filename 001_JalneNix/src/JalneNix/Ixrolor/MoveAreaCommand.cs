/*
 * Moves the player to the named area at the given save point through MainSystem, completing the
 * handle after the move has been awaited. An exception from the move leaves the handle
 * uncompleted.
 */
using Ixrolor;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "エリアを移動")]
    public class MoveAreaCommand : EventCommand
    {
        [SerializeField] private string areaName;
        [SerializeField] private string savePoint = "SP0";

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            MoveAreaAsync(handle).Forget();
        }

        private async UniTaskVoid MoveAreaAsync(CommandExecutionHandle handle)
        {
            await MainSystem.Instance.MovePlayerToArea(areaName, savePoint);
            handle.Complete();
        }
    }
}
