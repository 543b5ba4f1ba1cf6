/*
 * Ways a player position move command is given: absolute position, absolute anchor or relative
 * position.
 */
namespace JalneNix.Ixrolor
{
    public enum MovePlayerPositionCommandType
    {
        AbsolutePosition,
        AbsoluteAnchor,
        RelativePosition
    }
}
