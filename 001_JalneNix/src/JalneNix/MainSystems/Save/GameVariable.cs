/*
 * Typed game-variable values that MessagePack serializes polymorphically through the abstract
 * GameVariable base, with union tags choosing the concrete class on read. IntGameVariable reuses
 * the float storage but rounds on write and truncates on read.
 */
using MessagePack;
using UnityEngine;

namespace JalneNix.MainSystems.Save
{
    /// <summary>
    /// The union numbers are written into the data, so changing one alters how existing bytes map
    /// to classes.
    /// </summary>
    [MessagePack.Union(0, typeof(BoolGameVariable))]
    [MessagePack.Union(1, typeof(FloatGameVariable))]
    [MessagePack.Union(2, typeof(IntGameVariable))]
    [MessagePack.Union(3, typeof(StringGameVariable))]
    public abstract class GameVariable
    {
    }

    [MessagePackObject(false)]
    public class StringGameVariable : GameVariable
    {
        public StringGameVariable(string value) => Value = value;

        [Key(0)] public string Value { get; set; }
    }

    [MessagePackObject(false)]
    public class BoolGameVariable : GameVariable
    {
        public BoolGameVariable(bool value) => Value = value;

        [Key(0)] public bool Value { get; set; }
    }

    [MessagePackObject(false)]
    public class FloatGameVariable : GameVariable
    {
        public FloatGameVariable(float value) => Value = value;

        [Key(0)] public virtual float Value { get; set; }
    }

    [MessagePackObject(false)]
    public class IntGameVariable : FloatGameVariable
    {
        public IntGameVariable(float value) : base(value)
        {
        }

        [IgnoreMember]
        public override float Value
        {
            get => (int)base.Value;
            // Writing 2.6 stores 3 through RoundToInt, and the getter's cast returns a whole
            // number.
            set => base.Value = Mathf.RoundToInt(value);
        }
    }
}
