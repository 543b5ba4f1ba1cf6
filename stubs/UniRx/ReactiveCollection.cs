// Stand-in for UniRx's ReactiveCollection<T> and IReadOnlyReactiveCollection<T>; callers only use it as a list (no Observe* is called).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    public interface IReadOnlyReactiveCollection<T> : IEnumerable<T>
    {
    }

    public class ReactiveCollection<T> : Collection<T>, IReadOnlyReactiveCollection<T>
    {
    }
}
