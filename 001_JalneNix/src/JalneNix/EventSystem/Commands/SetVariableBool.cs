/*
 * Writes a bool into the save system's game context under a key built from the variable type, the
 * target key and the host event, then completes at once.
 */
using UniRx;
using System;
using JalneNix.MainSystems.Save;
using UnityEngine;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("Variable")]
	public class SetVariableBool : EventCommand
	{
		[UnityEngine.SerializeField]
		private string TargetKey;
		[UnityEngine.SerializeField]
		private bool Value;

		[UnityEngine.SerializeField]
		private VariableType VariableType;

		public override string DigestMessage()
		{
			return TargetKey + " = " + Value.ToString();
		}

		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			SaveSystem system=SubsystemManager.GetSystem<SaveSystem>();
		
			// The stored key depends on VariableType and on the playing host as well as TargetKey,
			// so the same TargetKey can map to different entries.
			var key = GameContext.GetKey(VariableType, TargetKey, context.EventPlayingHost);
			system.GameContext.SetValue(key, Value);
			
			return base.Execute(context);
		}
	}
}
