/*
 * Branches an event script on whether the item pouch holds at least Required of the named item,
 * with Invert flipping the test. It then plays the chosen nested command list.
 */
using UniRx;
using System;
using System.Collections.Generic;
using System.Linq;
using JalneNix.ItemSystem;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("Control")]
	public class IfHasItem : EventCommand
	{
		[UnityEngine.SerializeField]
		private string ItemName;
		[UnityEngine.SerializeField]
		private int Required;
		[UnityEngine.SerializeField]
		private bool Invert;

		[UnityEngine.SerializeField][EventCommandListReorderable(paginate=true)]
		private EventCommandList IsTrue;

		[UnityEngine.SerializeField][EventCommandListReorderable(paginate=true)]
		private EventCommandList IsFalse;
		public override string DigestMessage()
		{
			return base.DigestMessage();
		}

		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			bool check = false;

			ItemPouch itemPouch = SubsystemManager.GetSystem<SaveSystem>().GameContext?.s_ItemPouch;
		
			if (itemPouch != null)
			{
				// An entry counts only when its template name matches and its Count reaches
				// Required. For example, Required 3 against a stack of 2 gives false, and Required
				// 0 passes for any listed entry.
				check = itemPouch.ItemList.FirstOrDefault(a => a.ItemTemplete.Name == ItemName && a.Count >= Required) != null;
			}
			else
			{
				UnityEngine.Debug.LogWarning("ItemPouch is null");
			}

			// Comparing check with Invert works as XOR: check true with Invert false plays IsTrue,
			// and so does check false with Invert true. A null pouch leaves check false.
			if (check != Invert)
			{
				return IsTrue.Play(context);
			}
			else
			{
				return IsFalse.Play(context);
			}
		}

		public override List<EventCommand> GetChildEventCommands()
		{
			var retVal = new List<EventCommand>();
			retVal.AddRange(IsTrue);
			retVal.AddRange(IsFalse);
			return retVal;
		}
	}
}
