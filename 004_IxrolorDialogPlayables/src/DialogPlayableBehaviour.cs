/*
 * Carries a dialog message and its display settings as the per-clip data of a Timeline playable,
 * while each playback callback overridden here only writes a label to the Unity console.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Ixrolor.Dialog.Playables
{
    /// <summary>
    /// Required so that DialogClip can serialize an instance of this class as its template field.
    /// </summary>
    [System.Serializable]
    public class DialogPlayableBehaviour : PlayableBehaviour
    {
        [SerializeField] string message;
        [SerializeReference] DialogShowMessageSettings settings;

        public override void OnGraphStart(Playable playable)
        {
            Debug.Log("OnGraphStart");
        }

        public override void OnGraphStop(Playable playable)
        {
            Debug.Log("OnGraphStop");
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            Debug.Log("OnBehaviourPlay");
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            Debug.Log("OnBehaviourStop");
        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            Debug.Log("PrepareFrame");
        }

        /// <summary>
        /// Runs after PrepareFrame on each evaluated frame, and playerData receives the object
        /// bound to the owning track.
        /// </summary>
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            Debug.Log("ProcessFrame");
        }
    }
}
