/*
 * Branches an event script on whether its host event is running for the first time. It plays one
 * of two nested command lists and returns that list's observable, so the script waits for the
 * chosen branch.
 */
using UniRx;
using System;
using System.Collections.Generic;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("Control")]
	public class IfFirstTime : EventCommand
	{
		[UnityEngine.SerializeField]
		[UnityEngine.Tooltip("オンにすると、リロードするたびにtrueにリセットされるフラグを使用。")]
		private bool ResetOnLoad;

		[UnityEngine.SerializeField][EventCommandListReorderable(paginate = true)]
		private EventCommandList IsFirstTime;

		[UnityEngine.SerializeField][EventCommandListReorderable(paginate = true)]
		private EventCommandList IsNotFirstTime;

		public override string DigestMessage()
		{
			return base.DigestMessage();
		}

		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			bool isTrue = false;
			// ResetOnLoad picks the host's per-instance flag, which starts true on each new host
			// object. Otherwise the host's game-context flag is used.
			if (ResetOnLoad)
			{
				isTrue = context.EventPlayingHost.IsFirstTimeInThisInstance;
			}
			else
			{
				isTrue = context.EventPlayingHost.IsFirstTimeInGameContext;
			}
			if (isTrue)
			{
				return IsFirstTime.Play(context);
			}
			else
			{
				return IsNotFirstTime.Play(context);
			}
		}

		/// <summary>
		/// Children are returned with the first-time branch first and the other branch after it, so
		/// anything that walks child commands sees both branches.
		/// </summary>
		public override List<EventCommand> GetChildEventCommands()
		{
			var retVal = new List<EventCommand>();
			retVal.AddRange(IsFirstTime);
			retVal.AddRange(IsNotFirstTime);
			return retVal;
		}
	}
}
