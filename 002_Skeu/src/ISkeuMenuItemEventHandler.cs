/*
 * Receiver interface notified when a menu item is submitted.
 */
using UnityEngine.EventSystems;

namespace Skeu
{
    public interface ISkeuMenuItemEventHandler : IEventSystemHandler
    {
        void OnItemSubmit();
    }
}
