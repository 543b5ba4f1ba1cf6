using UnityEngine.SceneManagement;

namespace Ixrolor
{
    /// <summary>
    /// What to play and how. An asset's script gets the asset's saved event variables; a bare
    /// script gets fresh ones.
    /// </summary>
    public class EventPlayingOption
    {
        public EventPlayingOption(EventScriptAsset scriptAsset)
        {
            ScriptAsset = scriptAsset;
        }

        public EventPlayingOption(EventScript script)
        {
            Script = script;
        }

        public EventScriptAsset ScriptAsset { get; }
        public EventScript Script { get; }

        /// <summary>
        /// The scene whose RuntimeReferenceTable resolves the commands' ExposedReferences.
        /// </summary>
        public Scene SceneForRuntimeReference { get; set; }

        /// <summary>
        /// Null gives the play a new, empty store.
        /// </summary>
        public IVariableStore TemporaryVariables { get; set; }
    }
}
