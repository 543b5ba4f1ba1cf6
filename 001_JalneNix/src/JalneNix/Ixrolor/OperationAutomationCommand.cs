/*
 * Plays an OperationAutomator on a chosen IOperatable and completes once playback has been
 * awaited. The target is one of three player bodies or ghosts from PlayerSystem, or a serialized
 * object reference. The automator itself is resolved through the context's reference resolver.
 * Execute returns at once, and any exception thrown along the way leaves the handle uncompleted.
 */
using Cysharp.Threading.Tasks;
using Ixrolor;
using JalneNix.Operation.Automation;
using Seldemex.Utilities;
using System;
using UnityEngine;
using Seldemex.Utilities;
namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "自動オペ")]
    public class OperationAutomationCommand : EventCommand
    {
        public enum OperatableSelectionType
        {
            PlayerCurrentBody,
            PlayerDefaultBody,
            PlayerDefaultGhost,
            ObjectReference
        }

        [SerializeField]
        private ExposedReference<OperationAutomator> automator;
        [SerializeField]
        private OperatableSelectionType operatableSelection = OperatableSelectionType.PlayerCurrentBody;
        [SerializeField]
        [TypeRestriction(typeof(Operation.IOperatable))]
        private UnityEngine.Object operatableObjectReference;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            Do(context, handle).Forget();
        }

        private async UniTaskVoid Do(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var automationPlayer = automator.Resolve(context.ReferenceResolver);

            Operation.IOperatable target = null;

            var playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
            switch(operatableSelection)
            {
                case OperatableSelectionType.PlayerCurrentBody:
                    target = playerSystem.CurrentPlayerSubject.CurrentBody;
                    break;
                case OperatableSelectionType.PlayerDefaultBody:
                    target = playerSystem.CurrentPlayerSubject.DefaultBody;
                    break;
                case OperatableSelectionType.PlayerDefaultGhost:
                    target = playerSystem.CurrentPlayerSubject.DefaultGhost;
                    break;
                case OperatableSelectionType.ObjectReference:
                    // An object that does not implement IOperatable casts to null here and is
                    // rejected by the null check below.
                    target = operatableObjectReference as Operation.IOperatable;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A missing target throws rather than passing null on to Play.
            if (target is null) throw new NullReferenceException();

            await automationPlayer.Play(target);

            handle.Complete();
        }
    }
}
