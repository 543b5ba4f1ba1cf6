/*
 * Returns a subject that emits once and completes when DoSave calls back, so the script waits on
 * this save step.
 */
using UniRx;
using System;
using Cysharp.Threading.Tasks;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("System")]
	public class Save : EventCommand
	{
		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			var sub = new Subject<Unit>();
			// Forget starts the UniTask without awaiting it. Because DoSave contains no await, the
			// callback runs before Execute returns the subject.
			DoSave(() =>
			{
				sub.OnNext(Unit.Default);
				sub.OnCompleted();
			}).Forget();

			return sub;
		}
		private async UniTask DoSave(Action onCompleted)
		{
			SaveSystem system = SubsystemManager.GetSystem<SaveSystem>();
			
			UnityEngine.Debug.LogWarning("[Save] NOT IMPLEMENTED. TODO: Select manual save slot");
			onCompleted();
		}
	}
}
