/*
 * Fades the playing environment's screen in or out over Duration seconds and returns that fade's
 * observable, so the script resumes when the fade ends.
 */
using UniRx;
using System;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("General")]
	public class Fade : EventCommand
	{
		[UnityEngine.SerializeField]
		private bool In = true;
		[UnityEngine.SerializeField]
		private float Duration = 0.2f;
		public override string DigestMessage()
		{
			// In selects one of two labels, and the default Duration of 0.2 formats as "0.2s".
			return string.Format("{0} Duration: {1}s", In ? "暗転" : "明転", Duration);
		}
		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			if (In)
			{
				return context.PlayingEnvironment.Fade.Show(Duration);
			}
			else
			{
				return context.PlayingEnvironment.Fade.Hide(Duration);
			}
		}
	}
}
