/*
 * Position reference options: local, world or operatable.
 */
namespace JalneNix.Operation.Automation
{
    public enum PositionMode
    {
        Local,
        World,
        Operatable
    }
}
