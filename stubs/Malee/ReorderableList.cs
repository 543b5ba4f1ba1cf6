// Stand-in for Malee.List (ReorderableAttribute, ReorderableArray<T>): an inspector list drawer; at run time a serializable list.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Malee.List
{
    public class ReorderableAttribute : PropertyAttribute
    {
        public bool paginate;
    }

    [Serializable]
    // An IList<T>, as callers hand it on as one.
    public class ReorderableArray<T> : IList<T>
    {
        [SerializeField] private List<T> array = new List<T>();

        public int Count => array.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => array[index];
            set => array[index] = value;
        }

        public void Add(T item) => array.Add(item);

        public void Insert(int index, T item) => array.Insert(index, item);

        public bool Remove(T item) => array.Remove(item);

        public void RemoveAt(int index) => array.RemoveAt(index);

        public void Clear() => array.Clear();

        public bool Contains(T item) => array.Contains(item);

        public int IndexOf(T item) => array.IndexOf(item);

        public void CopyTo(T[] target, int arrayIndex) => array.CopyTo(target, arrayIndex);

        public IEnumerator<T> GetEnumerator() => array.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => array.GetEnumerator();
    }
}

namespace Malee
{
    // The project only names this namespace (using in EventScript.cs), so it holds an empty class.
    public static class ReorderableListPackage
    {
    }
}
