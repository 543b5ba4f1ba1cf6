/*
 * Asks the playing environment to start messaging with the configured messenger type,
 * "SmallWindow" by default, and then completes at once through the base Execute.
 */
using UniRx;
using System;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("Messaging")]
	public class StartMessaging : EventCommand
	{
		[UnityEngine.SerializeField] private string _MessengerType = "SmallWindow";
	
		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			context.PlayingEnvironment.StartMessaging(this, _MessengerType);
			return base.Execute(context);
		}
	}
}
