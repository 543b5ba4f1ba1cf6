using UnityEngine;

namespace Ixrolor
{
    /// <summary>
    /// A service for commands, placed on the player's GameObject or below it and found with
    /// GetModule.
    /// </summary>
    public abstract class EventScriptPlayerModule : MonoBehaviour
    {
    }
}
