/*
 * Adds HP to the saved player info as an event step, using either a fixed amount or the player's
 * maximum HP.
 */
using UniRx;
using System;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("Status")]
	public class HP : EventCommand
	{
		[UnityEngine.SerializeField]
		private int ValueToAdd;

		[UnityEngine.SerializeField]
		private bool Max;

		public override string DigestMessage()
		{
			if (Max)
			{
				return "全回復";
			}
			else
			{
				return "回復" + ValueToAdd.ToString();
			}
		}

		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			{
				// When MainSystem.Instance is not set, the save data is left alone and the command
				// still completes.
				if (MainSystem.Instance)
				{
					var system = SubsystemManager.GetSystem<SaveSystem>();
					var value = ValueToAdd;

					if (Max)
					{
						// With Max set, PlayerMaxHP is added to the current HP rather than
						// assigned to it.
						value = system.GameContext.s_PlayerInfo.PlayerMaxHP;
					}
					system.GameContext.s_PlayerInfo.PlayerHP += value;
				}
			}
			return base.Execute(context);
		}
	}
}
