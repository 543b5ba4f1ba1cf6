/*
 * Holds the scene objects an event presents through (dialogue window, letterbox, fade, speaker
 * data) and tracks which dialogue player is active.
 */
using System;
using UnityEngine;

namespace JalneNix.EventSystem
{
    [Serializable]
    public class EventPlayingEnvironment
    {
        [SerializeField] SmallWindowDialoguePlayer _SmallWindowDialoguePlayer;
        [SerializeField] Letterbox _Letterbox;
        [SerializeField] Fade _Fade;

        [SerializeField] public SpeakerInfoDictionary SpeakerInfoDictionary;

        public SmallWindowDialoguePlayer SmallWindowDialoguePlayer => _SmallWindowDialoguePlayer;
        public Letterbox Letterbox => _Letterbox;
        public Fade Fade => _Fade;

        public DialoguePlayer CurrentDialoguePlayer { get; private set; }
        /// <summary>
        /// Closes any active player first, then selects a player by name. Only "SmallWindow" is
        /// matched, and any other name leaves CurrentDialoguePlayer unchanged before Open is called
        /// on it.
        /// </summary>
        public void StartMessaging(Commands.StartMessaging command, string messanger)
        {
            // Unity's object-to-bool conversion treats an unassigned or destroyed player as false.
            if (CurrentDialoguePlayer)
            {
                CurrentDialoguePlayer.Close();
            }
            switch (messanger)
            {
                case "SmallWindow":
                    CurrentDialoguePlayer = SmallWindowDialoguePlayer;
                    break;
            }
            if (CurrentDialoguePlayer)
            {
                CurrentDialoguePlayer.Open(command);
            }
        }
    }
}
