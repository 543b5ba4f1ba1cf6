using UnityEngine;

namespace Ixrolor
{
    public abstract class EventScriptPlayerBase : MonoBehaviour
    {
        /// <summary>
        /// The running play's context; null when nothing plays.
        /// </summary>
        public EventExecutionContext CurrentContext { get; protected set; }

        /// <summary>
        /// Holds the event variables of script assets. Without one, each play of an asset starts
        /// with empty event variables.
        /// </summary>
        public virtual IScriptVariablesDatabase ScriptVariablesDatabase => null;

        /// <summary>
        /// The module on this GameObject or below it; null when absent.
        /// </summary>
        public T GetModule<T>() where T : EventScriptPlayerModule
        {
            return GetComponentInChildren<T>();
        }

        protected virtual void Start()
        {
        }

        internal IVariableStore GetEventVariables(EventScriptAsset scriptAsset)
        {
            var database = ScriptVariablesDatabase;
            return database != null ? database.GetStore(scriptAsset) : new RegularVariableStore();
        }
    }
}
