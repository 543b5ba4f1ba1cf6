using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// A stack of reusable objects. Get makes a new T when the pool is empty; the callbacks run on
/// every Get and Release.
/// </summary>
public class ObjectPool<T> where T : new()
{
    private readonly Stack<T> stack = new Stack<T>();
    private readonly UnityAction<T> onGet;
    private readonly UnityAction<T> onRelease;

    public ObjectPool(UnityAction<T> onGet, UnityAction<T> onRelease)
    {
        this.onGet = onGet;
        this.onRelease = onRelease;
    }

    public T Get()
    {
        var element = stack.Count == 0 ? new T() : stack.Pop();
        onGet?.Invoke(element);
        return element;
    }

    public void Release(T element)
    {
        onRelease?.Invoke(element);
        stack.Push(element);
    }
}
