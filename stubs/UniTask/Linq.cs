// Stand-in for the namespace Cysharp.Threading.Tasks.Linq: imported by callers, none of its members is called.
namespace Cysharp.Threading.Tasks.Linq
{
    internal static class NamespaceMarker
    {
    }
}
