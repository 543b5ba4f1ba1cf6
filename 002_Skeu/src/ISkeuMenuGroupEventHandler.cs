/*
 * Receiver interface for menu group enter and leave notifications.
 */
using UnityEngine.EventSystems;

namespace Skeu
{
    public interface ISkeuMenuGroupEventHandler : IEventSystemHandler
    {
        void OnGroupEnter();
        void OnGroupLeave(bool removedFromTree);
    }
}
