using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JalneNix;
using Seldemex.Utilities;
using UnityEngine.StandIn;

namespace Game.Tests
{
    /// <summary>
    /// Shared test helpers: serialized-field access by reflection, as the editor sets them, and a
    /// fresh engine with temporary data folders.
    /// </summary>
    public static class TestUtil
    {
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Set<T>(T target, string field, object value)
        {
            Field(target.GetType(), field).SetValue(target, value);
            return target;
        }

        public static TValue Get<TValue>(object target, string field) => (TValue)Field(target.GetType(), field).GetValue(target);

        private static FieldInfo Field(Type start, string field)
        {
            for (var type = start; type != null; type = type.BaseType)
            {
                var info = type.GetField(field, Fields | BindingFlags.DeclaredOnly)
                    ?? type.GetField($"<{field}>k__BackingField", Fields | BindingFlags.DeclaredOnly);
                if (info != null) return info;
            }

            throw new MissingFieldException(start.Name, field);
        }

        /// <summary>
        /// Resets the engine and the game's static state that an earlier test may have left
        /// mid-way (subsystems, save locks, the shared save queue), and points
        /// persistentDataPath at a new temporary folder.
        /// </summary>
        public static string FreshEngine()
        {
            if (SubsystemManager.IsInitialized)
            {
                try
                {
                    SubsystemManager.DisposeSystems();
                }
                catch (Exception)
                {
                }
            }

            ((IList)Field(typeof(SubsystemManager), "subsystems").GetValue(null)).Clear();
            Engine.Reset();
            AssetRegistry.Clear();
            foreach (var locker in new[] { SaveUnitIO.IsBusyForSavingLocker, SaveUnitIO.IsBusyForLoadingLocker })
            {
                foreach (var key in Get<List<object>>(locker, "Keys").ToArray()) locker.Unlock(key);
            }

            // Engine.Reset drops the waits of a save left running, which would hold the queue.
            var queue = Field(typeof(JalneNixIO), "Saving").GetValue(null);
            Set(queue, "IsRunning", false);
            foreach (var name in new[] { "Requests", "SavingRecords" })
            {
                var records = Get<object>(queue, name);
                records.GetType().GetMethod("Clear").Invoke(records, null);
            }

            var dir = Path.Combine(Path.GetTempPath(), "jalnenix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Engine.SetPaths(dir, UnityEngine.Application.streamingAssetsPath);
            return dir;
        }
    }
}
