/*
 * On each 2D trigger entry, compares the entering collider's GameObject with the current player
 * body's GameObject and, only on a match, plays the area name display with this component's
 * serialized name and caption. PlayerSystem is fetched from SubsystemManager on first use and
 * cached.
 */
using UnityEngine;
using JalneNix.Operation;

namespace JalneNix
{
    public class AreaNameTrigger : MonoBehaviour
    {
        [SerializeField] private string name;
        [SerializeField] private string caption;

        private PlayerSystem playerSystem;

        protected PlayerSystem PlayerSystem
        {
            get
            {
                if (playerSystem == null)
                {
                    playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
                }

                return playerSystem;
            }
        }

        void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject == PlayerSystem.CurrentPlayerSubject.CurrentBody.GetGameObject())
            {
                PlayerSystem.AreaName.Play(name, caption);
            }
        }
    }
}
