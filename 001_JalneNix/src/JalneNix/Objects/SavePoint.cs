/*
 * A field event that, when played, stores its place id in the current save header and records this
 * object as the saving point, as the scene name and object name joined by a slash.
 */
using UnityEngine;

using JalneNix.EventSystem;
using JalneNix.MainSystems.Save;

namespace JalneNix.Objects
{
    public class SavePoint : FieldEvent
    {
        [SerializeField] string SavingPointName = default;

        protected override void OnPlayEvent()
        {
            SaveSystem.Current.Header.PlaceId = SavingPointName;
            SaveSystem.Current.GameContext.s_PlayerInfo.SavingPoint = ""+ gameObject.scene.name + "/" + gameObject.name;
        }
    }
}
