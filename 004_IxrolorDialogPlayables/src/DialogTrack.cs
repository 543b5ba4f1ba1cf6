/*
 * Timeline track that accepts only DialogClip items, binds to a DialogProviderBase object and uses
 * a fixed editor color.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Ixrolor.Dialog.Playables
{
    [TrackClipType(typeof(DialogClip))]
    [TrackBindingType(typeof(DialogProviderBase))]
    [TrackColor(0.89f, 0.545f, 0.305f)]
    public class DialogTrack : TrackAsset
    {
        void Start()
        {
        }

        void Update()
        {
        }
    }
}
