/*
 * Base component for objects that keep state in the save data. Bool values are stored in the
 * SaveSystem's GameContext under local-variable keys built from the host object and a key name.
 * The SaveSystem is fetched on first use and cached after that.
 */
using JalneNix.MainSystems.Save;
using UnityEngine;

namespace JalneNix
{
    public class JalneNixObject : MonoBehaviour
    {
        [SerializeField] private ObjectId _ObjectId = default;
        public ObjectId ObjectId => _ObjectId;

        SaveSystem saveSystem;

        protected SaveSystem SaveSystem
        {
            get
            {
                if (saveSystem == null)
                {
                    saveSystem = SubsystemManager.GetSystem<SaveSystem>();
                }
                return saveSystem;
            }
        }

        /// <summary>
        /// Passing the host into GameContext.GetKey scopes the key to that object, so subclasses
        /// use short key names.
        /// </summary>
        public static string GetLocalVariableKey(JalneNixObject host, string key) =>
            GameContext.GetKey(VariableType.LocalVariable, key, host);

        string GetLocalVariableKey(string key) => GetLocalVariableKey(this, key);

        protected void SetBool(string key, bool value) => SaveSystem.GameContext.SetBool(GetLocalVariableKey(key), value);
        /// <summary>
        /// Returns false when the key has never been set; use HasKeyBool to tell that case apart
        /// from a stored false.
        /// </summary>
        protected bool GetBool(string key) => SaveSystem.GameContext.GetBool(GetLocalVariableKey(key), false);
        protected bool HasKeyBool(string key) => SaveSystem.GameContext.HasKeyBool(GetLocalVariableKey(key));
    }
}
