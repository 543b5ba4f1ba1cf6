/*
 * Evaluates a list of conditions against the host event and plays either the IsTrue or the IsFalse
 * nested command list, returning that list's observable.
 */
using UniRx;
using System;
using System.Collections.Generic;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("Variable")]
	public class IfVariableBool : EventCommand
	{
		[UnityEngine.SerializeField]
		[Malee.List.Reorderable()]
		private ConditionList Conditions;
		
		[UnityEngine.SerializeField][EventCommandListReorderable(paginate=true)]
		private EventCommandList IsTrue;

		[UnityEngine.SerializeField][EventCommandListReorderable(paginate=true)]
		private EventCommandList IsFalse;

		public override string DigestMessage()
		{
			return "";
		}

		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			// Evaluation uses the context's EventPlayingHost, which FieldEvent.Run sets to itself
			// before playback.
			if (Conditions.Evaluate(context.EventPlayingHost))
			{
				return IsTrue.Play(context);
			}
			else
			{
				return IsFalse.Play(context);
			}
		}
	}
}
