// Stand-in for UnityEngine.Rendering.CommandBuffer and RenderTargetIdentifier: no commands run.
namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
    }

    public struct RenderTargetIdentifier
    {
    }
}
