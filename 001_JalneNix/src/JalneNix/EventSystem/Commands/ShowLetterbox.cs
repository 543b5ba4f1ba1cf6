/*
 * Shows or hides the letterbox bars with the chosen transition and duration, and returns the
 * letterbox observable so the script waits for it.
 */
using UniRx;
using System;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("General")]
	public class ShowLetterbox : EventCommand
	{
		[UnityEngine.SerializeField]
		private bool Hide;	// true : Hide the letterboxes
		[UnityEngine.SerializeField]
		private Letterbox.LetterboxTransition Transition;
		[UnityEngine.SerializeField]
		private float Duration;

		public override string DigestMessage()
		{
			// Enum.GetName gives the transition's declared name, or null for a value outside the
			// enum, which Format prints as empty text.
			return string.Format("{0} ({1}, {2} s)", Hide ? "隠す" : "表示",
				Enum.GetName(typeof(Letterbox.LetterboxTransition), Transition), Duration);
		}

		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			if (Hide)
			{
				return context.PlayingEnvironment.Letterbox.Hide(Transition, Duration);
			}
			else
			{
				return context.PlayingEnvironment.Letterbox.Show(Transition, Duration);
			}
		}
	}
}
