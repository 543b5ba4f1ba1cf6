using UnityEngine;

namespace Ixrolor.Dialog
{
    /// <summary>
    /// A speaker kept as an asset, referenced by message settings.
    /// </summary>
    public abstract class SpeakerInfoAsset : ScriptableObject
    {
        public abstract ISpeakerInfo SpeakerInfo { get; }
    }
}
