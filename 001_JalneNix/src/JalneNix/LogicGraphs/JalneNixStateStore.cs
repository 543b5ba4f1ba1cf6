/*
 * Keeps logic graph state in three nested dictionaries: group, then node, then key, with each
 * value wrapped in a typed StateValue object that MessagePack can serialize. SetValue marks the
 * store as not ready until Commit is called, and OnBeforeSerialize warns if the store is
 * serialized in that state. NodeEntry's static constructor registers factories for bool, int,
 * float and string. Writing a type that has no registered factory throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using LogicGraphs;
using MessagePack;
using UnityEngine;

namespace JalneNix.LogicGraphs
{
    [MessagePackObject]
    public partial class JalneNixStateStore: ILogicGraphStateStore, IMessagePackSerializationCallbackReceiver, ILoggerSubject
    {
        [MessagePack.IgnoreMember]
        public string LoggerName => "JalneNixStateStore";

        [Key(0)]
        public Dictionary<string, GroupEntry> Groups { get; set; } = new Dictionary<string, GroupEntry>();

        /// <summary>
        /// Creates and adds an empty group on a miss. Because TryGetValue also goes through here,
        /// reading from an unknown group still adds that group to Groups.
        /// </summary>
        private GroupEntry GetGroupEntry(string group)
        {
            if (!Groups.TryGetValue(group, out GroupEntry groupEntry))
            {
                groupEntry = new GroupEntry();
                Groups.Add(group, groupEntry);
            }

            return groupEntry;
        }

        /// <summary>
        /// Starts true, so a new or freshly loaded store can be serialized without a warning.
        /// SetValue clears it and Commit sets it again.
        /// </summary>
        private bool ReadyToSerialize { get; set; } = true;

        public void SetValue<T>(string group, string node, string key, T value)
        {
            GetGroupEntry(group).SetValue(node, key, value);
            ReadyToSerialize = false;
        }


        public bool TryGetValue<T>(string group, string node, string key, out T value)
        {
            return GetGroupEntry(group).TryGetValue(node, key, out value);
        }

        public void Commit()
        {
            ReadyToSerialize = true;
        }

        #region Serialization Implementation

        /// <summary>
        /// Only logs a warning; serialization still goes ahead with whatever values are present.
        /// </summary>
        public void OnBeforeSerialize()
        {
            if (!ReadyToSerialize)
            {
                ODebug.LogWarning(this, "This StateStore is not ready to be serialized!");
            }
        }

        public void OnAfterDeserialize()
        {
        }

        [MessagePackObject]
        public class GroupEntry
        {
            [Key(0)]
            public Dictionary<string, NodeEntry> Nodes { get; set; } = new Dictionary<string, NodeEntry>();

            /// <summary>
            /// Creates the node entry on first write, so callers never need to register nodes
            /// beforehand.
            /// </summary>
            public void SetValue<T>(string node, string key, T value)
            {
                if (!Nodes.TryGetValue(node, out NodeEntry e))
                {
                    e = new NodeEntry();
                    Nodes.Add(node, e);
                }

                e.SetValue(key, value);
            }

            /// <summary>
            /// Unlike the group lookup, a missing node is not created here; the method just returns
            /// false with a default value.
            /// </summary>
            public bool TryGetValue<T>(string node, string key, out T value)
            {
                if (Nodes.TryGetValue(node, out NodeEntry e))
                {
                    return e.TryGetValue(key, out value);
                }

                value = default;
                return false;
            }
        }

        [MessagePackObject]
        public class NodeEntry
        {
            [Key(0)]
            public Dictionary<string, IStateValue> Values { get; set; } = new Dictionary<string, IStateValue>();

            private IStateValue<T> CreateStateValue<T>(T value)
            {
                if (StateValueProvider<T>.TryCreate(value, out IStateValue<T> created))
                {
                    return created;
                }

                throw new NotSupportedException("This type of state is not supported.");
            }

            /// <summary>
            /// A key keeps the type it was first written with. For example, after writing the int
            /// 3, SetValue&lt;int&gt;(key, 5) replaces the wrapper with a new one, but
            /// SetValue&lt;float&gt;(key, 1f) logs an error and throws InvalidOperationException.
            /// </summary>
            public void SetValue<T>(string key, T value)
            {
                if (Values.TryGetValue(key, out IStateValue sv))
                {
                    if (!(sv is IStateValue<T>))
                    {
                        Debug.LogError(
                            "[JalneNixStateStore] The requested state is already set with a different type.");
                        throw new InvalidOperationException();
                    }
                }

                Values[key] = CreateStateValue(value);
            }

            /// <summary>
            /// A type mismatch counts as a miss. Reading a stored int through
            /// TryGetValue&lt;float&gt; returns false with value 0, not a converted number.
            /// </summary>
            public bool TryGetValue<T>(string key, out T value)
            {
                if (Values.TryGetValue(key, out IStateValue sv))
                {
                    if (sv is IStateValue<T> typedSv)
                    {
                        value = typedSv.Value;
                        return true;
                    }
                }

                value = default;
                return false;
            }

            /// <summary>
            /// Runs before the first NodeEntry is created, including by deserialization. This way
            /// the factories exist before any CreateStateValue call made through an instance.
            /// </summary>
            static NodeEntry()
            {
                Debug.Log("StateValueProvider initialized.");
                StateValueProvider<bool>.CreateFunc = x => new StateValueBool(x);
                StateValueProvider<int>.CreateFunc = x => new StateValueInt(x);
                StateValueProvider<float>.CreateFunc = x => new StateValueFloat(x);
                StateValueProvider<string>.CreateFunc = x => new StateValueString(x);
            }
        }

        /// <summary>
        /// Each closed generic type has its own static CreateFunc, so the factory for T is found by
        /// type alone, with no dictionary lookup. TryCreate returns false when nothing was
        /// registered for that T.
        /// </summary>
        private static class StateValueProvider<T>
        {
            public static Func<T, IStateValue<T>> CreateFunc { private get; set; }

            public static bool TryCreate(T value, out IStateValue<T> result)
            {
                if (CreateFunc != null)
                {
                    result = CreateFunc(value);
                    return true;
                }

                result = default;
                return false;
            }
        }

        /// <summary>
        /// The out modifier makes the interface covariant for reference types. For example, a
        /// StateValue&lt;string&gt; also matches IStateValue&lt;object&gt;.
        /// </summary>
        public interface IStateValue<out T> : IStateValue
        {
            T Value { get; }
        }

        /// <summary>
        /// Holds the value under MessagePack key 0. The constructor is the only place the value is
        /// set, apart from the public setter.
        /// </summary>
        public abstract class StateValue<T> : IStateValue<T>
        {
            [Key(0)]
            public T Value { get; set; }

            protected StateValue(T value)
            {
                Value = value;
            }
        }


        /// <summary>
        /// Each supported type gets a concrete, non-generic MessagePack class that only passes its
        /// value to the base constructor.
        /// </summary>
        [MessagePackObject]
        public class StateValueBool : StateValue<bool>
        {
            public StateValueBool(bool value) : base(value)
            {
            }
        }

        [MessagePackObject]
        public class StateValueInt : StateValue<int>
        {
            public StateValueInt(int value) : base(value)
            {
            }
        }

        [MessagePackObject]
        public class StateValueFloat : StateValue<float>
        {
            public StateValueFloat(float value) : base(value)
            {
            }
        }

        [MessagePackObject]
        public class StateValueString : StateValue<string>
        {
            public StateValueString(string value) : base(value)
            {
            }
        }

        #endregion
    }
}
