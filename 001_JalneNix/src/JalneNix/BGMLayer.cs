/*
 * Base for BGM layers, each owning one BGMLayerState; the subclasses differ only by type.
 */
namespace JalneNix
{
    public abstract class BGMLayer
    {
        public BGMLayerState State { get; } = new BGMLayerState();
    }

    public class AreaBGMLayer : BGMLayer
    {
        
    }

    public class EventBGMLayer : BGMLayer
    {
        
    }
}
