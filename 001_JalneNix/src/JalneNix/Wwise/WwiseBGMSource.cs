/*
 * Plays a BGM state for this object and pauses it along with the component. Disabling stops the
 * events but keeps isPlayingSelf, so enabling again replays only what Play started and Stop has
 * not ended.
 */
using UnityEngine;
using JalneNix.Wwise;

namespace JalneNix.Wwise
{
    public class WwiseBGMSource : MonoBehaviour
    {
        [SerializeField]
        bool playOnStart;
        [SerializeField]
        WwiseBGMState state;

        bool isPlayingSelf;
        
        /// <summary>
        /// True only when this source asked to play and the state is still playing.
        /// </summary>
        public bool IsPlaying => isPlayingSelf && state.IsPlaying;

        void Start() 
        {
            if (playOnStart) Play();
        }

        private void OnEnable()
        {
            if (isPlayingSelf)
            {
                state.Play(gameObject);
            }
        }

        public void Play()
        {
            isPlayingSelf = true;
            state.Play(gameObject);
        }

        public void Stop()
        {
            isPlayingSelf = false;
            state.Stop(gameObject);
        }

        private void OnDisable()
        {
            state.Stop(gameObject);
        }
    }
}
