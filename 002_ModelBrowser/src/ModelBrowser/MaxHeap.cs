/*
 * Binary heap whose root is the element with the largest CompareTo value.
 */
using System;

namespace ModelBrowser
{
    public class MaxHeap<T> : BinaryHeap<T> where T : IComparable<T>
    {
        public MaxHeap() : base(HeapType.Max)
        {
        }
    }
}
