/*
 * Binary heap whose root is the element with the smallest CompareTo value.
 */
using System;

namespace ModelBrowser
{
    public class MinHeap<T> : BinaryHeap<T> where T : IComparable<T>
    {
        public MinHeap() : base(HeapType.Min)
        {
        }
    }
}
