/*
 * Closes the current dialogue player and returns its close observable, so the script waits until
 * closing finishes.
 */
using System;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("Messaging")]
	public class EndMessaging : EventCommand
	{
		public override IObservable<UniRx.Unit> Execute(EventExecutionContext context)
		{
			return context.PlayingEnvironment.CurrentDialoguePlayer?.Close();
		}
	}
}
