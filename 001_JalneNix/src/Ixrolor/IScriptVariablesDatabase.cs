using System.Collections.Generic;

namespace Ixrolor
{
    /// <summary>
    /// The event variable stores of script assets, keyed by EventScriptAsset.Id; the game saves it.
    /// </summary>
    public interface IScriptVariablesDatabase
    {
        IEnumerable<string> IdEntries { get; }

        /// <summary>
        /// The store of this id, created when absent.
        /// </summary>
        IVariableStore GetStore(string scriptAssetId);

        bool HasKey(string scriptAssetId);
    }
}
