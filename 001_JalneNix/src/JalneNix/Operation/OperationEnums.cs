/*
 * Operation enumerations for act buttons, action info layers, input sources, key identifiers and
 * soul types. SoulType has the same member names as EntityType, but the two are separate types.
 */
namespace JalneNix.Operation
{
    public enum ActButtonType
    {
        Act1,
        Act2,
        Act3
    }

    public enum ActionInfoLayer
    {
        Physical,
        Ghost,
        Possessing
    }

    public enum InputSourceType
    {
        Keyboard,
        Gamepad
    }

    public enum KeyId
    {
        Jump,
        Act1,
        Act2,
        Act3,
        Pause,
        Horizontal,
        Vertical
    }

    public enum SoulType
    {
        None,
        Friend,
        Enemy,
        Neutral
    }
}
