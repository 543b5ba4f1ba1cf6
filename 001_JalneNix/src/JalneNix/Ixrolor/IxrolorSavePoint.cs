/*
 * Field event that, when played, marks the current save with this place's name and a
 * scene-qualified saving point.
 */
using JalneNix.EventSystem;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    public class IxrolorSavePoint : IxrolorFieldEvent
    {
        [SerializeField] private string savingPointName;
        private SaveSystem saveSystem;
        protected SaveSystem SaveSystem
        {
            get
            {
                if (saveSystem is null)
                {
                    saveSystem = SubsystemManager.GetSystem<SaveSystem>();
                }

                return saveSystem;
            }
        }

        /// <summary>
        /// The saving point is the scene name plus the object name, so scene "Town" with object
        /// "Bed" gives "Town/Bed".
        /// </summary>
        protected override void OnPlayEvent()
        {
            SaveSystem.Current.Header.PlaceId = savingPointName;
            SaveSystem.Current.GameContext.s_PlayerInfo.SavingPoint =
                gameObject.scene.name + "/" + gameObject.name;
        }
    }
}
