using System;
using UnityEngine;

namespace Ixrolor.Dialog
{
    public abstract class MenuWindowBase : MonoBehaviour
    {
        /// <summary>
        /// Shows the items; onSelected gets the chosen item's index.
        /// </summary>
        public abstract void Open(DialogShowMenuSettings settings, Action<int> onSelected);
    }
}
