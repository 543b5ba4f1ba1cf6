/*
 * Groups ten Wwise events, one for each Skeu UI state change or menu action, into a serializable
 * series. The series can live in a reusable asset or inline on a component. The asset only wraps
 * one series, and the series exposes read-only accessors; its inspector headers match the state
 * tag groups that the trigger reads.
 */
using AK.Wwise;
using UnityEngine;
using Event = AK.Wwise.Event;

namespace JalneNix.Skeu
{
    /// <summary>
    /// Makes the asset creatable from the editor's Create menu under the given name.
    /// </summary>
    [CreateAssetMenu(fileName = "SkeuWwiseEventPreset", menuName = "JalneNix/SkeuWwiseEventPreset")]
    public class SkeuWwiseEventPresetAsset : ScriptableObject
    {
        [SerializeField] 
        private SkeuWwiseEventSeries series;

        public SkeuWwiseEventSeries Series => series;
    }
    
    [System.Serializable]
    public class SkeuWwiseEventSeries
    {
        [Header("Visibility")]
        [SerializeField]
        private Event evShow;
        [SerializeField]
        private Event evHide;
        [Header("Basic")]
        [SerializeField]
        private Event evActive;
        [SerializeField]
        private Event evInactive;
        [Header("Focusing")]
        [SerializeField]
        private Event evFocused;
        [SerializeField]
        private Event evUnfocused;
        [Header("MenuItem")]
        [SerializeField]
        private Event evItemSubmit;
        [Header("MenuGroup")]
        [SerializeField]
        private Event evGroupEnter;
        [SerializeField]
        private Event evGroupLeave;
        /// <summary>
        /// Posted in addition to the leave event when a group is removed from the tree.
        /// </summary>
        [SerializeField]
        private Event evGroupCancel;
        
        public Event EvShow => evShow;

        public Event EvHide => evHide;

        public Event EvActive => evActive;

        public Event EvInactive => evInactive;

        public Event EvFocused => evFocused;

        public Event EvUnfocused => evUnfocused;

        public Event EvItemSubmit => evItemSubmit;

        public Event EvGroupEnter => evGroupEnter;

        public Event EvGroupLeave => evGroupLeave;

        public Event EvGroupCancel => evGroupCancel;
    }
}
