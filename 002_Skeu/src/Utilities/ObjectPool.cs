/*
 * Reuses instances in last-in first-out order and creates a new one when the pool is empty;
 * ListPool clears each list on release, so Get hands back empty lists.
 */
using System.Collections.Generic;

namespace Skeu.Utilities
{
    public class ObjectPool<T> where T : new()
    {
        private Stack<T> pool = new Stack<T>();

        public virtual T Get()
        {
            if (pool.Count > 0)
            {
                return pool.Pop();
            }

            return new T();
        }

        public virtual void Release(T target)
        {
            pool.Push(target);
        }
    }

    public class ListPool<T> : ObjectPool<List<T>>
    {
        public override void Release(List<T> target)
        {
            base.Release(target);
            target.Clear();
        }
    }
}
