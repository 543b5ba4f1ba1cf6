/*
 * Holds the savable game state: player info, item pouch, event states, typed global variables,
 * script variables, and the scenario and logic-graph state stores. It is a MessagePack object
 * whose integer-keyed members make up the serialized layout. At runtime, global variables live in
 * private dictionaries of ReactiveProperty values so observers can react to changes, while the s_
 * dictionaries of plain values exist for serialization. OnBeforeSerialize copies current values
 * into the plain dictionaries, and OnAfterDeserialize builds new reactive wrappers from them. A
 * debug page drawn with immediate-mode GUI shows the global variables and lets a developer edit
 * scenario states or step them through the phases of the SaveSystem's scenario definition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MessagePack;
using JalneNix.ItemSystem;
using JalneNix.LogicGraphs;
using JalneNix.Ixrolor;
using UniRx;
using UnityEngine;

namespace JalneNix.MainSystems.Save
{
    /// <summary>
    /// With keyAsPropertyName false, the integer Key numbers, not member names, identify each
    /// member in the serialized data, so renumbering or reusing a key changes how existing bytes
    /// are read.
    /// </summary>
    [MessagePackObject(false)]
    public class GameContext : IMessagePackSerializationCallbackReceiver
    {
        [Key(0)] public PlayerInfo s_PlayerInfo;
        [Key(1)] public ItemPouch s_ItemPouch { get; set; } // set inside tasks like (LoadDefault, New)
        [Key(2)] public Dictionary<string, EventState> s_EventStates { get; set; }
        [Key(3)] public bool s_IsNewData { get; set; }

        /// <summary>
        /// Serialization mirrors of the reactive dictionaries below. SetValue never writes here;
        /// they are only refreshed by OnBeforeSerialize, so between saves they can hold older
        /// values than the accessors return.
        /// </summary>
        [Key(4)] public Dictionary<string, int> s_GlobalVariablesInt { get; set; } = new();
        [Key(5)] public Dictionary<string, bool> s_GlobalVariablesBool { get; set; } = new();
        [Key(6)] public Dictionary<string, string> s_GlobalVariablesString { get; set; } = new();

        /// <summary>
        /// Runtime store that every accessor reads and writes. These dictionaries have no Key, so
        /// they are not serialized directly and are rebuilt from the s_ mirrors in
        /// OnAfterDeserialize.
        /// </summary>
        private Dictionary<string, ReactiveProperty<int>> GlobalVariablesInt { get; set; } = new();
        private Dictionary<string, ReactiveProperty<bool>> GlobalVariablesBool { get; set; } = new();
        private Dictionary<string, ReactiveProperty<string>> GlobalVariablesString { get; set; } = new();

        [Key(7)] public SerializableScriptVariablesDatabase s_ScriptVariables { get; set; } =
            new SerializableScriptVariablesDatabase();

        [Key(8)] public ScenarioStateStore ScenarioStates { get; set; } = new ScenarioStateStore();
        [Key(9)] public JalneNixStateStore LogicGraphStateStore { get; set; } = new JalneNixStateStore();

        #region Access specialized methods

        public void SetBool(string key, bool value) => SetValue(key, value);
        public bool HasKeyBool(string key) => HasKey<bool>(key);
        public bool GetBool(string key, bool defaultValue = false) => GetValue(key, defaultValue);

        #endregion

        #region Access generic methods

        /// <summary>
        /// Maps T to its reactive dictionary. The typeof checks already guarantee the match, so the
        /// as-cast only satisfies the generic return type. Any other T, such as float, yields null,
        /// which every caller turns into InvalidEnumArgumentException.
        /// </summary>
        private Dictionary<string, ReactiveProperty<T>> GetCollection<T>()
        {
            if (typeof(T) == typeof(int)) return GlobalVariablesInt as Dictionary<string, ReactiveProperty<T>>;
            if (typeof(T) == typeof(bool)) return GlobalVariablesBool as Dictionary<string, ReactiveProperty<T>>;
            if (typeof(T) == typeof(string)) return GlobalVariablesString as Dictionary<string, ReactiveProperty<T>>;
            return null;
        }

        /// <summary>
        /// The struct constraint lets this accept int and bool of the three supported types, so
        /// string values cannot be set through it.
        /// </summary>
        public void SetValue<T>(string key, T value) where T : struct
        {
            var collection = GetCollection<T>();
            if (collection == null) throw new InvalidEnumArgumentException();

            // An existing key keeps its ReactiveProperty instance and only has Value replaced, so
            // current subscribers are notified and references handed out earlier stay live.
            if (collection.ContainsKey(key))
            {
                collection[key].Value = value;
                return;
            }

            collection.Add(key, new ReactiveProperty<T>(value));
        }

        public bool HasKey<T>(string key)
        {
            var collection = GetCollection<T>();
            if (collection == null) throw new InvalidEnumArgumentException();

            return collection.ContainsKey(key);
        }

        /// <summary>
        /// A missing key is not just defaulted but inserted through GetReactiveProperty with a
        /// logged warning. For example, GetBool("x") on an empty store returns false and leaves "x"
        /// stored as false.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            var result = GetReactiveProperty(key, defaultValue);
            if (result != null) return result.Value;

            throw new InvalidEnumArgumentException();
        }

        /// <summary>
        /// ReactivePropertyが欲しい人用
        /// </summary>
        public ReactiveProperty<T> GetReactiveProperty<T>(string key, T defaultValue)
        {
            // Returns the stored property itself, so a subscriber sees later SetValue calls on the
            // same key.
            var collection = GetCollection<T>();
            if (collection == null) throw new InvalidEnumArgumentException();

            if (collection.ContainsKey(key)) return collection[key];

            Debug.LogWarning("GameContext: Key \"" + key + "\" was not found.");
            // The first caller's default is stored. A later call for the same key with a different
            // default gets the stored value, not its own default.
            collection.Add(key, new ReactiveProperty<T>(defaultValue));
            return collection[key];
        }

        #endregion

        #region State Serialization/Deserialization

        /// <summary>
        /// Runs after MessagePack has filled the keyed members. Data lacking the pouch or any of
        /// the three mirrors leaves them null, so they are defaulted before being wrapped;
        /// ToDictionary would throw on a null source.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (s_ItemPouch == null) s_ItemPouch = new ItemPouch(new List<ItemGroup>());
            if (s_GlobalVariablesBool == null) s_GlobalVariablesBool = new Dictionary<string, bool>();
            if (s_GlobalVariablesInt == null) s_GlobalVariablesInt = new Dictionary<string, int>();
            if (s_GlobalVariablesString == null) s_GlobalVariablesString = new Dictionary<string, string>();

            Debug.LogWarning("OnAfterDeserialize");

            // Each saved value gets its own new ReactiveProperty, replacing whatever the reactive
            // dictionaries held before.
            GlobalVariablesBool = s_GlobalVariablesBool.ToDictionary(pair => pair.Key , pair => new ReactiveProperty<bool>(pair.Value));
            GlobalVariablesInt = s_GlobalVariablesInt.ToDictionary(pair => pair.Key , pair => new ReactiveProperty<int>(pair.Value));
            GlobalVariablesString = s_GlobalVariablesString.ToDictionary(pair => pair.Key , pair => new ReactiveProperty<string>(pair.Value));
        }

        /// <summary>
        /// Snapshots current reactive values into the keyed mirrors just before MessagePack writes
        /// them; without this, the saved globals would be whatever the mirrors last held.
        /// </summary>
        public void OnBeforeSerialize()
        {
            s_GlobalVariablesBool =
                GlobalVariablesBool.ToDictionary(pair => pair.Key, pair => pair.Value.Value);
            s_GlobalVariablesInt =
                GlobalVariablesInt.ToDictionary(pair => pair.Key, pair => pair.Value.Value);
            s_GlobalVariablesString =
                GlobalVariablesString.ToDictionary(pair => pair.Key, pair => pair.Value.Value);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Builds a storage key from the variable's scope. Given the key "opened" and a host whose
        /// ObjectId prints as "abc", a local variable yields "abc/opened", an event variable
        /// "abc/!EventVariable/opened", and a global "opened". Only GlobalVariable works with a
        /// null host; the other scopes dereference it.
        /// </summary>
        public static string GetKey(VariableType type, string key, JalneNixObject host = null)
        {
            return type switch
            {
                VariableType.LocalVariable => $"{host.ObjectId}/{key}",
                VariableType.EventVariable => $"{host.ObjectId}/!EventVariable/{key}",
                VariableType.GlobalVariable => key,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        #endregion

        #region For Debug

        /// <summary>
        /// GUI state kept between OnGUI calls: the state row being edited as text, its edit buffer,
        /// and one jump target shared by every row.
        /// </summary>
        ScenarioState currentEditingScenarioState;
        string tempScenarioState;
        ScenarioState currentJumpTarget;

        /// <summary>
        /// Uses GUILayout, so it has to be called during an OnGUI pass. It rereads all data on each
        /// call and keeps only the fields above between frames.
        /// </summary>
        internal void OnGUIGameContextPage()
        {
            GUILayout.Label("Scenario Sate");
            foreach (var state in ScenarioStates.ScenarioStates)
            {
                if (state == null) continue;

                GUILayout.BeginHorizontal();
                // Only the row whose state is, by reference, currentEditingScenarioState is in
                // edit mode; Edit seeds the buffer from that state's text form.
                if (currentEditingScenarioState != state)
                {
                    GUILayout.Label(state.ToString());

                    if (GUILayout.Button("Edit"))
                    {
                        currentEditingScenarioState = state;
                        tempScenarioState = currentEditingScenarioState.ToString();
                    }
                }
                else
                {
                    tempScenarioState = GUILayout.TextField(tempScenarioState);
                    if (GUILayout.Button("Apply"))
                    {
                        // ScenarioState.Parse turns the edited text back into a state, which is
                        // copied into the row's state before edit mode ends.
                        currentEditingScenarioState.SetValue(ScenarioState.Parse(tempScenarioState));
                        currentEditingScenarioState = null;
                    }

                    if (GUILayout.Button("Cancel"))
                    {
                        currentEditingScenarioState = null;
                    }
                }

                GUILayout.EndHorizontal();
                // The phase list comes from the SaveSystem's scenario definition. The buttons
                // below only move currentJumpTarget across it; only Jump writes the target to this
                // row's state.
                var phaseDictionary = SubsystemManager.GetSystem<SaveSystem>().ScenarioStateDefinition;
                GUILayout.BeginHorizontal();
                {
                    // The target is seeded from the first non-null row drawn and then stays shared
                    // across rows and frames.
                    if (currentJumpTarget == null)
                    {
                        currentJumpTarget = state;
                    }

                    GUILayout.Label(currentJumpTarget.ToString(), GUILayout.Width(120));
                    // prevPhase advances only to phases that start a new chapter. The loop stops
                    // at the first chapter start at or after the target and picks the chapter
                    // start before it. With chapters 1,1,2,2,3 and the target at chapter 2's
                    // second phase, it moves to chapter 2's first phase; pressed again, it moves
                    // to chapter 1's first phase.
                    if (GUILayout.Button("|<<", GUILayout.Width(50)))
                    {
                        var prevPhase = phaseDictionary.Phases.First();
                        var moveTo = prevPhase;
                        foreach (var p in phaseDictionary.Phases)
                        {
                            if (prevPhase.State.Chapter < p.State.Chapter)
                            {
                                if (currentJumpTarget <= p.State)
                                {
                                    moveTo = prevPhase ;
                                    break;
                                }

                                prevPhase = p;
                            }
                        }

                        if (moveTo != null) currentJumpTarget = moveTo.State;
                    }

                    if (GUILayout.Button("<", GUILayout.Width(20)))
                    {
                        // Picks the last listed phase below the target, which is the nearest
                        // earlier phase when Phases is in ascending order. Nothing changes when no
                        // phase is earlier.
                        var prev = phaseDictionary.Phases.LastOrDefault(p => p.State < currentJumpTarget);
                        if (prev != null) currentJumpTarget = prev.State;
                    }

                    if (GUILayout.Button(">", GUILayout.Width(20)))
                    {
                        var next = phaseDictionary.Phases.FirstOrDefault(p => currentJumpTarget < p.State);
                        if (next != null) currentJumpTarget = next.State;
                    }

                    if (GUILayout.Button(">>|", GUILayout.Width(50)))
                    {
                        // Selects the first chapter-start phase after the target, so a target in
                        // chapter 2 moves to chapter 3's first phase. When the loop finds none,
                        // moveTo stays at the first phase, and the check below keeps the target
                        // from moving backwards.
                        var prevPhase = phaseDictionary.Phases.First();
                        var moveTo = prevPhase;
                        foreach (var p in phaseDictionary.Phases)
                        {
                            if (prevPhase.State.Chapter < p.State.Chapter)
                            {
                                if (currentJumpTarget < p.State)
                                {
                                    moveTo = p ;
                                    break;
                                }

                                prevPhase = p;
                            }
                        }

                        if (moveTo != null && currentJumpTarget < moveTo.State) currentJumpTarget = moveTo.State;
                    }

                    if (GUILayout.Button("Jump", GUILayout.Width(50)))
                    {
                        state.SetValue(currentJumpTarget);
                    }
                }
                GUILayout.EndHorizontal();

                // The description is shown only when the target equals a defined phase exactly,
                // which a hand-edited state may not do.
                var phase = phaseDictionary.Phases.FirstOrDefault(p => p.State == currentJumpTarget);

                if (phase != null)
                {
                    GUILayout.Label(phase.Description);
                }
            }

            // Read-only listing of the reactive values, not the serialized mirrors.
            GUILayout.Label("Global Variables (Bool)");
            foreach (var pair in GlobalVariablesBool)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(pair.Key);
                GUILayout.Label(pair.Value.Value.ToString());
                GUILayout.EndHorizontal();
            }
            
            GUILayout.Label("Global Variables (Int)");
            foreach (var pair in GlobalVariablesInt)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(pair.Key);
                GUILayout.Label(pair.Value.Value.ToString());
                GUILayout.EndHorizontal();
            }
            
            GUILayout.Label("Global Variables (String)");            
            foreach (var pair in GlobalVariablesString)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(pair.Key);
                GUILayout.Label(pair.Value.Value.ToString());
                GUILayout.EndHorizontal();
            }
        }

        #endregion
    }
}
