/*
 * Abstract dialogue UI base: subclasses open and close the dialogue, play messages and show
 * choices, reporting the chosen index through a callback, with the environment taken from a
 * serialized script player.
 */
using System;
using UniRx;
using UnityEngine;

namespace JalneNix.EventSystem
{
    public abstract class DialoguePlayer : MonoBehaviour
    {
        [SerializeField] EventScriptPlayer EventScriptPlayer;
        protected EventPlayingEnvironment EventPlayingEnvironment => EventScriptPlayer.EventPlayingEnvironment;

        public abstract void Open(Commands.StartMessaging command);

        public abstract IObservable<Unit> Close();

        public abstract IObservable<Unit> PlayMessage(Commands.ShowMessage command);
        public abstract void ShowSwitch(Commands.ShowSwitch command, System.Action<int> onSelected);

        public abstract void CloseSwitch();

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
