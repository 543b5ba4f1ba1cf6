/*
 * Event command that evaluates a bool variable reference and stores the result under targetKey in
 * the current save's incremental game context. When withSaving is set, it also writes an
 * incremental save before it completes the handle.
 */
using System;
using Cysharp.Threading.Tasks;
using Ixrolor;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalneNix.Ixrolor
{
    /// <summary>
    /// シナリオフェーズにおけるインクリメンタルゲームコンテキストに対し、boolフラグが代入されます。
    /// </summary>
    [EventCommand("地下楼", "インクリメンタルフラグのセット")]
    public class SetIncrementalGameContextFlag : EventCommand
    {
        [SerializeField]
        private bool withSaving = true;

        [SerializeField]
        private string targetKey;
        
        [SerializeField]
        private BoolVariableReference value;
        
        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            ExecuteAsync(context, handle).Forget();
        }

        private async UniTaskVoid ExecuteAsync(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var save = SubsystemManager.GetSystem<SaveSystem>();

            var b = false;
            // b starts as false and is passed by ref, so whatever Evaluate leaves in it is what
            // gets stored.
            value.Evaluate(context, ref b);
            // The indexer adds the key or overwrites an existing value.
            save.Current.IncrementalGameContext.BoolVariables[targetKey] = b;
            if (withSaving)
            {
                // With saving on, the handle completes only after this save finishes.
                await save.SaveCurrentIncremental();
            }

            handle.Complete();
        }
    }
}
