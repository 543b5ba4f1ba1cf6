/*
 * Becomes active when the current player's default body enters this trigger and inactive when it
 * leaves; other colliders are ignored. Callbacks that arrive before the subsystems are initialized
 * are dropped.
 */
using UnityEngine;

namespace JalneNix.LogicGraphs
{
    public class LGTouchTrigger : LogicObject
    {
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (!SubsystemManager.IsInitialized)
            {
                return;
            }

            PlayerSystem playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
            // The comparison uses the collider's own GameObject, so a collider on a child of the
            // player body does not match.
            if (collision.gameObject ==
                ((playerSystem.CurrentPlayerSubject.DefaultBody as MonoBehaviour)!).gameObject)
            {
                IsActive = true;
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (!SubsystemManager.IsInitialized)
            {
                return;
            }

            PlayerSystem playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
            if (other.gameObject ==
                ((playerSystem.CurrentPlayerSubject.DefaultBody as MonoBehaviour)!).gameObject)
            {
                IsActive = false;
            }
        }
    }
}
