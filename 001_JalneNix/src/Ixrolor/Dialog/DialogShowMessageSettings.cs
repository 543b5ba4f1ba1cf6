using System;
using UnityEngine;

namespace Ixrolor.Dialog
{
    /// <summary>
    /// One message and how it may be advanced. Providers may take a derived type
    /// (DialogProvider&lt;TSettings&gt;).
    /// </summary>
    [Serializable]
    public class DialogShowMessageSettings
    {
        [SerializeField] private string message;
        [SerializeField] private SpeakerInfoAsset speaker;
        [SerializeField] private string face;
        [SerializeField] private bool allowSpeedUp = true;
        [SerializeField] private bool allowSkipping = true;
        [SerializeField] private bool autoMode;

        public virtual string Message => message;

        /// <summary>
        /// Null when no speaker is set.
        /// </summary>
        public ISpeakerInfo SpeakerInfo => speaker ? speaker.SpeakerInfo : null;

        public string Face => face;
        public bool AllowSpeedUp => allowSpeedUp;
        public bool AllowSkipping => allowSkipping;

        /// <summary>
        /// The message advances by itself once fully shown.
        /// </summary>
        public bool AutoMode => autoMode;

        /// <summary>
        /// Copies these settings into target, the message as Message gives it.
        /// </summary>
        internal void CopyTo(DialogShowMessageSettings target)
        {
            target.message = Message;
            target.speaker = speaker;
            target.face = face;
            target.allowSpeedUp = allowSpeedUp;
            target.allowSkipping = allowSkipping;
            target.autoMode = autoMode;
        }
    }
}
