using System.Collections.Generic;
using UnityEngine.Events;

public static class ListPool<T>
{
    // Object pool to avoid allocations.
    private static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(null, Clear);
        
    //Works as a static plugin of the ListPool Class
    private static void Clear(List<T> l)
    {
        l.Clear();
    }
    
    public static List<T> Get()
    {
        return s_ListPool.Get();
    }

    /// <summary>
    /// Don't keep using a list after releasing it, because the pool can hand it out again.
    /// </summary>
    public static void Release(List<T> toRelease)
    {
        s_ListPool.Release(toRelease);
    }
}
