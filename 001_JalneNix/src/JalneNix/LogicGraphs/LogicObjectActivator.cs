/*
 * Turns its GameObject on or off to match each logic state it receives, including restored states.
 */
using LogicGraphs;
using UnityEngine;

namespace JalneNix.LogicGraphs
{
    public class LogicObjectActivator : MonoBehaviour, ILogicGraphOutputTarget
    {
        
        public void ApplyLogicState(bool value, bool isStateRestoration)
        {
            gameObject.SetActive(value);
        }
    }
}
