/*
 * Exposes a public DeactiveAllPages method whose body is empty.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JalneNix.Settings
{
    public class SettingsPages : MonoBehaviour
    {
        public void DeactiveAllPages(){}
    }
}
