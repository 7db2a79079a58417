using System;

namespace 퐱
{
    /// <summary>
    /// Heap whose root is the largest element by CompareTo.
    /// </summary>
    public class MaxHeap<T> : BinaryHeap<T> where T : IComparable<T>
    {
        public MaxHeap() : base(HeapType.Max)
        {
        }
    }
}
