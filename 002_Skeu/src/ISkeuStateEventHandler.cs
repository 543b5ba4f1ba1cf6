/*
 * Receiver interface handed the item's StateTag after each state change.
 */
using UnityEngine.EventSystems;

namespace Skeu
{
    public interface ISkeuStateEventHandler : IEventSystemHandler
    {
        void OnStateUpdated(StateTag state);
    }
}
