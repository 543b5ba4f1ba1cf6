/*
 * Stores shop settings for an event script. Executing it throws NotSupportedException, so it
 * cannot run as a script step.
 */
using UniRx;
using System;
using System.Collections.Generic;
using JalneNix.UI;

namespace JalneNix.EventSystem.Commands
{
    [EventCommand("System")]
	public class ShowShop : EventCommand
	{
        /// <summary>
        /// useEntriesInContext defaults to true. entries holds ShopEntry values set in the
        /// inspector.
        /// </summary>
        [UnityEngine.SerializeField]
        private bool useEntriesInContext = true;
        
        [UnityEngine.SerializeField]
        private ShopEntry[] entries;

		public override string DigestMessage()
		{
			return base.DigestMessage();
		}
		
		public override List<EventCommand> GetChildEventCommands()
		{
			return base.GetChildEventCommands();
		}
        
		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			throw new System.NotSupportedException();
		}
	}
}
