/*
 * Core enumerations for BGM layer post behavior, main system status, save slot type and update
 * mode.
 */
namespace JalneNix
{
    public enum BGMLayerPostBehavior
    {
        None,
        ClearOverride,
        ClearOverrideAndUpdate
    }

    public enum MainSystemStatus
    {
        None,
        Initializing,
        Initialized
    }

    public enum SaveSlotType
    {
        Manual,
        Auto
    }

    public enum UpdateMode
    {
        Scaled,
        Unscaled
    }
}
