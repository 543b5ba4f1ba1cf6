/*
 * Two update modes, Scaled and Unscaled, for animation modules.
 */
namespace Skeu
{
    public enum SkeuAnimationModuleUpdateMode
    {
        Scaled,
        Unscaled
    }
}
