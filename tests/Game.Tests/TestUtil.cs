using System;
using System.IO;
using System.Reflection;
using UnityEngine.StandIn;

namespace Game.Tests
{
    /// <summary>
    /// Shared test helpers: serialized-field access by reflection, as the editor sets them, and a
    /// fresh engine with temporary data folders.
    /// </summary>
    public static class TestUtil
    {
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Set<T>(T target, string field, object value)
        {
            Field(target, field).SetValue(target, value);
            return target;
        }

        public static TValue Get<TValue>(object target, string field) => (TValue)Field(target, field).GetValue(target);

        private static FieldInfo Field(object target, string field)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, Fields | BindingFlags.DeclaredOnly);
                if (info != null) return info;
            }

            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>Resets the engine and points persistentDataPath at a new temporary folder.</summary>
        public static string FreshEngine()
        {
            Engine.Reset();
            AssetRegistry.Clear();
            var dir = Path.Combine(Path.GetTempPath(), "jalnenix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Engine.SetPaths(dir, UnityEngine.Application.streamingAssetsPath);
            return dir;
        }
    }
}
