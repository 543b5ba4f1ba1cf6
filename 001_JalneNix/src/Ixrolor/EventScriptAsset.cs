using UnityEngine;

namespace Ixrolor
{
    /// <summary>
    /// A script saved as an asset. Id keys the script's event variables in the
    /// IScriptVariablesDatabase.
    /// </summary>
    public class EventScriptAsset : ScriptableObject
    {
        [SerializeField] private string id;
        [SerializeField] private EventScript script = new EventScript();

        /// <summary>
        /// The asset name stands in when no id is set.
        /// </summary>
        public string Id => string.IsNullOrEmpty(id) ? name : id;

        public EventScript Script => script;
    }
}
