/*
 * Holds one event's saved state, serialized with MessagePack under keys 0 and 1: named variables
 * plus a separate first-time flag. The reserved key "!IsFirstTime" returns that flag instead of a
 * dictionary entry; any other unknown key gives null.
 */
using MessagePack;
using System.Collections.Generic;

namespace JalneNix.MainSystems.Save
{
    [MessagePackObject]
    public class EventState
    {
        private static readonly string VAR_KEY_ISFIRSTTIME = "!IsFirstTime";

        [Key(0)]
        public Dictionary<string, GameVariable> Variables { get; set; }

        [Key(1)]
        public BoolGameVariable IsFirstTime { get; set; }

        public GameVariable GetVariable(string Key)
        {
            if (Key == VAR_KEY_ISFIRSTTIME)
                return IsFirstTime;
            else if (Variables.TryGetValue(Key, out GameVariable g))
                return g;
            else
                return null;
        }

        /// <summary>
        /// Returns null both when the key is absent and when the stored variable is not of type T,
        /// so a null result does not tell the two cases apart.
        /// </summary>
        public T GetVariable<T>(string Key) where T : GameVariable
        {
            if (Key == VAR_KEY_ISFIRSTTIME)
            {
                if (IsFirstTime is T)
                    return IsFirstTime as T;
                else
                    return null;
            }
            else if (Variables.TryGetValue(Key, out GameVariable g) && g is T)
                return g as T;
            else
                return null;
        }
    }

}
