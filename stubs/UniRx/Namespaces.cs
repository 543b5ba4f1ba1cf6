// Stand-in for the namespaces UniRx.Diagnostics and UniRx.Toolkit: imported by callers, none of their members is called.
namespace UniRx.Diagnostics
{
    internal static class NamespaceMarker
    {
    }
}

namespace UniRx.Toolkit
{
    internal static class NamespaceMarker
    {
    }
}
