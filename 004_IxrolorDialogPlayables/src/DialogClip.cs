/*
 * Defines a Timeline clip that builds a dialog behaviour playable from its serialized template
 * each time the timeline graph is created.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Ixrolor.Dialog.Playables
{
    public class DialogClip : PlayableAsset, ITimelineClipAsset
    {
        [SerializeField] DialogPlayableBehaviour template = new DialogPlayableBehaviour();

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var tp = ScriptPlayable<DialogPlayableBehaviour>.Create(graph, template);
            var dcp = tp.GetBehaviour();
            return tp;
        }

        public ClipCaps clipCaps
        {
            // None means these clips declare no blending, looping, speed or extrapolation support.
            get { return ClipCaps.None; }
        }
    }
}
