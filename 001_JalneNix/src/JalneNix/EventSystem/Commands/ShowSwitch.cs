/*
 * Shows a choice list through the current dialogue player. When a choice is picked, it closes the
 * choice UI and plays the nested command list at the same index. The returned subject completes
 * once that branch finishes, so the script stays paused across both the choice and its branch.
 */
using UniRx;
using System;
using System.Collections.Generic;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("Messaging")]
	public class ShowSwitch : EventCommand
	{
		[UnityEngine.SerializeField]
		private string[] _Choices;
		public string[] Choices
		{
			get { return _Choices; }
		}

		[UnityEngine.SerializeField]
		private bool _Localized;
		public bool Localized
		{
			get { return _Localized; }
		}

		[UnityEngine.SerializeField]
		private ORLL.Unity.LocalizedString[] _LocalizedChoices;
		public ORLL.Unity.LocalizedString[] LocalizedChoices
		{
			get { return _LocalizedChoices; }
		}

		/// <summary>
		/// Branch lists are matched to choices by index, so their order must follow the order of
		/// the choices.
		/// </summary>
		[UnityEngine.SerializeField][EventCommandListReorderable(paginate=true)]
		private List<EventCommandList> _Bifurcations;
		public override List<EventCommand> GetChildEventCommands()
		{
			var retVal = new List<EventCommand>();
			if(_Bifurcations != null)
			{
				foreach(var bifurcation in _Bifurcations)
				{
					retVal.AddRange(bifurcation);
				}
			}
			return retVal;
		}

		public override string DigestMessage()
		{
			// A null choice array gives an empty summary. Otherwise the choices are joined as "A /
			// B".
			if(_Choices == null) return "";
			return string.Join(" / ", _Choices);
		}

		/// <summary>
		/// The subject belongs to the command instance and is shared across runs. A new Execute
		/// completes the previous subject before replacing it.
		/// </summary>
		private Subject<Unit> CurrentStream;
		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			if (CurrentStream != null)
			{
				CurrentStream.OnCompleted();
			}
			CurrentStream = new Subject<Unit>();
			context.PlayingEnvironment.CurrentDialoguePlayer.ShowSwitch(this, (index) =>
			{
				context.PlayingEnvironment.CurrentDialoguePlayer.CloseSwitch();
				var subscription = _Bifurcations[index].Play(context);
				// Only completion is forwarded. The branch's values are ignored and the subject
				// never calls OnNext, so anything waiting sees only completion.
				subscription.Subscribe(_ => { }, () =>
				{
					CurrentStream.OnCompleted();
				});
			});
			return CurrentStream;
		}
	}
}
