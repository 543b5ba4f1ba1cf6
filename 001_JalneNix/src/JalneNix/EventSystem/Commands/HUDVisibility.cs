/*
 * Changes HUD visibility through the main system's HUD manager: first the show-all and hide-all
 * switches, then named elements to show and then to hide. The command completes at once.
 */
using UniRx;
using System;

namespace JalneNix.EventSystem.Commands
{
    [EventCommand("General")]
    public class HUDVisibility : EventCommand
    {
        [UnityEngine.SerializeField]
        private bool ShowAll;

        [UnityEngine.SerializeField]
        private bool HideAll;

        [UnityEngine.SerializeField]
        private string[] ToShow;

        [UnityEngine.SerializeField]
        private string[] ToHide;

        public override IObservable<Unit> Execute(EventExecutionContext context)
        {
            if (ShowAll)
            {
                MainSystem.Instance.HUDManagerInstance.ShowAll();
            }

            // HideAll runs after ShowAll, so when both are set everything is hidden before the
            // name lists apply.
            if (HideAll)
            {
                MainSystem.Instance.HUDManagerInstance.HideAll();
            }

            foreach (var name in ToShow)
            {
                MainSystem.Instance.HUDManagerInstance.Show(name);
            }

            // Hides run after shows, so a name that appears in both lists ends up hidden.
            foreach (var name in ToHide)
            {
                MainSystem.Instance.HUDManagerInstance.Hide(name);
            }

            return base.Execute(context);
        }
    }
}
