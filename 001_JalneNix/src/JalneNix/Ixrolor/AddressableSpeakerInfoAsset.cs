/*
 * Asset wrapper exposing an inspector-configured addressable speaker info through the
 * SpeakerInfoAsset interface.
 */
using Ixrolor.Dialog;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    [CreateAssetMenu(menuName = "Ixrolor/SpeakerInfo (Addressable)")]
    public class AddressableSpeakerInfoAsset : SpeakerInfoAsset
    {
        [SerializeField] private AddressableSpeakerInfo speakerInfo;
        public override ISpeakerInfo SpeakerInfo => speakerInfo;
    }
}
