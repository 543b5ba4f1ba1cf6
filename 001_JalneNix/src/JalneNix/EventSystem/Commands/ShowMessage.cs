/*
 * Holds the data for one dialogue line: speaker, face, text effect, plain or localized text, and
 * options for speeding up and skipping. Execute passes the whole command to PlayMessage on the
 * current dialogue player and returns that observable, so the script waits for the line to finish.
 */
using UnityEngine;
using ORLL.Unity;
using UniRx;
using System;
using JalneNix.MainSystems.Save;

namespace JalneNix.EventSystem.Commands
{
	[EventCommand("Messaging")]
	public class ShowMessage : EventCommand
	{
		[UnityEngine.SerializeField] private string _Speaker;
		public string Speaker
		{
			get
			{
				return _Speaker;
			}
		}
		[UnityEngine.SerializeField] private string _Face;
		public string Face
		{
			get
			{
				return _Face;
			}
		}
		[UnityEngine.SerializeField] public TextEffectMask _TextEffect;

		[UnityEngine.SerializeField]
		[UnityEngine.TextArea(3, 5)]
		private string _Message;
		public string Message
		{
			get
			{
				return _Message;
			}
		}

		[SerializeField] private bool _Localized;
		public bool Localized
		{
			get { return _Localized; }
		}

		[SerializeField] private LocalizedString _LocalizedMessage;
		public LocalizedString LocalizedMessage
		{
			get { return _LocalizedMessage; }
		}

		/// <summary>
		/// AllowSpeedUp and AllowSkipping default to true and, unlike the other settings, are
		/// public fields rather than read-only properties.
		/// </summary>
		[UnityEngine.SerializeField]
		public bool AllowSpeedUp = true;
		[UnityEngine.SerializeField]
		public bool AllowSkipping = true;

		public override string DigestMessage()
		{
			// The summary always uses the plain _Message text, even when _Localized is set.
			return _Speaker + " (" + _Face + "): " + _Message;
		}

		public override IObservable<Unit> Execute(EventExecutionContext context)
		{
			return context.PlayingEnvironment.CurrentDialoguePlayer.PlayMessage(this);
		}
	}
}
