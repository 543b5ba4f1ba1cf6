using System;

namespace Ixrolor
{
    public static class VariableStoreExtensions
    {
        /// <summary>
        /// False, with value default, when the key is absent or its value is not a T. A number
        /// of another primitive type (as a loaded save may give) is converted.
        /// </summary>
        public static bool TryGetValue<T>(this IVariableStore store, string key, out T value)
        {
            value = default;
            if (store == null || !store.HasKey(key)) return false;

            var raw = store.GetValue(key);
            if (raw is T typed)
            {
                value = typed;
                return true;
            }

            if (raw != null && raw.GetType().IsPrimitive && typeof(T).IsPrimitive)
            {
                try
                {
                    value = (T)Convert.ChangeType(raw, typeof(T));
                    return true;
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                }
            }

            return false;
        }

        public static IVariableStore GetStore(this IScriptVariablesDatabase database, EventScriptAsset scriptAsset)
        {
            return database.GetStore(scriptAsset.Id);
        }
    }
}
