/*
 * Posts a play or stop Wwise event on a game object only when its own IsPlaying flag actually
 * changes, so calling Play twice in a row posts the play event once.
 */
using AK.Wwise;
using UnityEngine;
using Event = AK.Wwise.Event;

namespace JalneNix.Wwise
{
    [System.Serializable]
    public class WwiseBGMState
    {
        [SerializeField]
        Event evPlay;
        [SerializeField]
        Event evStop;

        public bool IsPlaying { get; private set; }

        public void Play(GameObject gameObject)
        {
            if (IsPlaying) return;
            IsPlaying = true;
            evPlay.Post(gameObject);
        }

        public void Stop(GameObject gameObject)
        {
            if (!IsPlaying) return;
            IsPlaying = false;
            evStop.Post(gameObject);
        }
    }
}
