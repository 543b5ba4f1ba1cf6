/*
 * Gathers UniTasks into a pooled list so a caller can await them together. In the shown code it is
 * disposed after WhenAll is awaited, which returns the list to a static pool shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Skeu.Utilities
{
    public class CompositeUniTaskFactory : IDisposable
    {
        private List<UniTask> collection = CollectionPool.Get();

        private static ListPool<UniTask> CollectionPool { get; } = new ListPool<UniTask>();

        public void Add(UniTask t)
        {
            collection.Add(t);
        }

        public void Remove(UniTask t)
        {
            collection.Remove(t);
        }

        public UniTask WhenAll()
        {
            return UniTask.WhenAll(collection);
        }

        public UniTask WhenAny()
        {
            return UniTask.WhenAny(collection);
        }

        public void Dispose()
        {
            CollectionPool.Release(collection);
        }
    }
}
