// Stand-in for UnityEngine.ScriptableObject.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Creates instances by reflection, fills defaults, registers them.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(instance);
            Engine.TrackScriptable(instance);
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
