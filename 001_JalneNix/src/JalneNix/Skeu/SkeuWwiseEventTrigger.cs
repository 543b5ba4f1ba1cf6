/*
 * Plays Wwise events on this object when a Skeu element changes state, or when a menu item or
 * group reports an action. State updates are turned into edge events by keeping the last
 * visibility, active and focus flags. The event set comes from a preset asset or from an inline
 * series.
 */
using Skeu;
using UnityEngine;


namespace JalneNix.Skeu
{
    public class SkeuWwiseEventTrigger : MonoBehaviour, ISkeuStateEventHandler, ISkeuMenuItemEventHandler, ISkeuMenuGroupEventHandler
    {
        [SerializeField]
        private bool usePreset = true;
        [SerializeField] 
        private SkeuWwiseEventPresetAsset preset;
        [SerializeField]
        private SkeuWwiseEventSeries inlineSeries;

        /// <summary>
        /// The preset is used only when usePreset is on and an asset is assigned; otherwise the
        /// inline series is used.
        /// </summary>
        private SkeuWwiseEventSeries Series
        {
            get
            {
                if (usePreset && preset)
                {
                    return preset.Series;
                }
                return inlineSeries;
            }
        }

        /// <summary>
        /// All three flags start false, so a first update that is already Show, Active or Focused
        /// posts the matching enter event.
        /// </summary>
        private bool show;
        private bool active;
        private bool focused;

        public void OnStateUpdated(StateTag state)
        {
            var nextShow = state.GetTag("Visibility") == "Show";
            var nextActive = state.GetTag("Basic") == "Active";
            var nextFocused = state.GetTag("Focusing") == "Focused";

            // Example: when Visibility goes from any other tag to Show, EvShow is posted once. A
            // repeated Show update posts nothing until the state leaves Show.
            if (!show & nextShow)
            {
                Series.EvShow.Post(gameObject);
            }
            else if (show && !nextShow)
            {
                Series.EvHide.Post(gameObject);
            }

            if (!active && nextActive)
            {
                Series.EvActive.Post(gameObject);
            }
            else if (active && !nextActive)
            {
                Series.EvInactive.Post(gameObject);
            }
            
            if (!focused && nextFocused)
            {
                Series.EvFocused.Post(gameObject);
            }
            else if (focused && !nextFocused)
            {
                Series.EvUnfocused.Post(gameObject);
            }

            show = nextShow;
            active = nextActive;
            focused = nextFocused;
        }

        public void OnItemSubmit()
        {
            Series.EvItemSubmit.Post(gameObject);
        }

        public void OnGroupEnter()
        {
            Series.EvGroupEnter.Post(gameObject);
        }

        public void OnGroupLeave(bool removedFromTree)
        {
            Series.EvGroupLeave.Post(gameObject);
            if (removedFromTree)
            {
                Series.EvGroupCancel.Post(gameObject);
            }
        }
    }
}
