/*
 * Array-backed binary heap used by MinHeap and MaxHeap, where the subclass's heap type decides in
 * HasPriority whether smaller or larger CompareTo results rise to the root. Push appends at the
 * end and sifts up, while Pop moves the last element to the root and sifts down. Children of index
 * i sit at 2i+1 and 2i+2, and both directions compare only through HasPriority and move elements
 * only through Swap.
 */
using System;
using System.Linq;

namespace ModelBrowser
{
    public abstract class BinaryHeap<T> : 퐢<T> where T : IComparable<T>
    {
        protected enum HeapType
        {
            Min = 0,
            Max = 1
        }

        private readonly HeapType heapType;
        private T[] elements = Array.Empty<T>();
        /// <summary>
        /// Starts at 15 and grows to 31, 63 and so on, staying one less than a power of two; Clear
        /// sets it back to 15.
        /// </summary>
        private int capacity = 15;
        private int count = 0;

        protected BinaryHeap(HeapType heapType)
        {
            this.heapType = heapType;

            // Clear allocates the first 15-slot array, replacing the empty initial one.
            this.Clear();
        }

        private T[] GetElements() => elements;

        private void SetElements(T[] value) => elements = value;

        public int GetCount() => count;

        private void SetCount(int value) => count = value;

        public bool HasItems()
        {
            return this.GetCount() > 0;
        }

        public void Clear()
        {
            this.SetCount(0);
            capacity = 15;
            this.SetElements(new T[capacity]);
        }

        public void Push(T item)
        {
            // Growing copies only the first count slots into the larger array.
            if (this.GetCount() == capacity)
            {
                capacity = capacity * 2 + 1;
                var grown = new T[capacity];
                Array.Copy(this.GetElements(), 0, grown, 0, this.GetCount());
                this.SetElements(grown);
            }

            this.GetElements()[this.GetCount()] = item;
            this.SetCount(this.GetCount() + 1);

            var index = this.GetCount() - 1;

            // Sift up: in a max heap holding [5, 3], pushing 7 lands at index 2, whose parent (2 -
            // 1) / 2 = 0 holds 5, so they swap and the loop ends at the root.
            while (index > 0)
            {
                var parent = (index - 1) / 2;

                if (this.HasPriority(index, parent))
                {
                    this.Swap(parent, index);
                    index = parent;
                }
                else
                    return;
            }
        }

        public void Push(params T[] items)
        {
            foreach (var item in items)
                this.Push(item);
        }

        public T Pop()
        {
            if (this.GetCount() == 0)
                throw new InvalidOperationException(a.af.푝푒());

            var top = this.GetElements()[0];

            this.SetCount(this.GetCount() - 1);

            // The last element moves to the root before sifting down; when the heap is now empty
            // there is nothing to move.
            if (this.GetCount() > 0)
                this.Swap(0, this.GetCount());

            // Clearing the vacated slot drops the array's reference to the removed element.
            this.GetElements()[this.GetCount()] = default(T);

            var index = 0;

            while (true)
            {
                // best holds the best of index and its children.
                var best = index;
                var leftChild = index * 2 + 1;
                var rightChild = index * 2 + 2;

                if (leftChild < this.GetCount() && this.HasPriority(leftChild, index))
                    best = leftChild;

                if (rightChild < this.GetCount() && this.HasPriority(rightChild, best))
                    best = rightChild;

                if (best == index)
                {
                    break;
                }
                else
                {
                    this.Swap(index, best);
                    index = best;
                }
            }

            return top;
        }

        public T Peek()
        {
            if (this.GetCount() == 0)
                throw new InvalidOperationException(a.af.푝푈());

            return this.GetElements()[0];
        }

        private bool HasPriority(int first, int second)
        {
            // Out-of-range indexes never win, so a missing child is never chosen.
            if (first >= this.GetCount() || second >= this.GetCount())
                return false;

            var result = this.GetElements()[first].CompareTo(this.GetElements()[second]);
            return (this.heapType == HeapType.Min && result < 0) || (this.heapType == HeapType.Max && result > 0);
        }

        private void Swap(int first, int second)
        {
            if (first == second)
                return;

            var held = this.GetElements()[first];
            this.GetElements()[first] = this.GetElements()[second];
            this.GetElements()[second] = held;
        }

        public override string ToString()
        {
            // Joins the live elements in array order, which is heap order, not sorted order.
            return string.Join(a.af.푝(), this.GetElements().Take(this.GetCount()));
        }
    }
}
