/*
 * Layouting options for a text scroller: none or hidden.
 */
namespace JalneNix.UI
{
    public enum TextScrollerLayoutingType
    {
        None,
        Hidden
    }
}
