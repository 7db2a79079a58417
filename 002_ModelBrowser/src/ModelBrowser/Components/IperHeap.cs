/*
 * Declares a generic collection contract over comparable items, with counting, adding, removing
 * and peeking.
 */
using System;

namespace ModelBrowser.Components
{
    public interface IperHeap<T> where T : IComparable<T>
    {
        int Count { get; }
        bool Any();
        void Add(T item);
        void Add(params T[] items);
        T Remove();
        T Peek();
    }
}
