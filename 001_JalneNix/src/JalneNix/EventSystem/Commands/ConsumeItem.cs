/*
 * Removes one unit of the named item from the saved item pouch as an event-script step, then
 * completes through the base command's Execute.
 */
using UniRx;
using System;
using System.Linq;
using JalneNix.ItemSystem;

namespace JalneNix.EventSystem.Commands
{
    [EventCommand("Item")]
	public class ConsumeItem : EventCommand
	{
		[UnityEngine.SerializeField]
		private string ItemName;
		public override string DigestMessage()
		{
			return base.DigestMessage();
		}

		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			var itemPouch = SubsystemManager.GetSystem<SaveSystem>()?.GameContext?.s_ItemPouch;

			if (itemPouch != null)
			{
				// Only the first entry whose template name matches is used. If no entry matches,
				// nothing is removed and no warning is logged.
				itemPouch.ItemList.FirstOrDefault(a => a.ItemTemplete.Name == ItemName)?.Throw(1);
			}
			else
			{
				UnityEngine.Debug.LogWarning("ItemPouch is null");
			}

			return base.Execute(context);
		}
	}
}
