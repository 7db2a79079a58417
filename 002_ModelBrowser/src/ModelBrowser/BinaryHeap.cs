using System;
using System.Linq;

namespace ModelBrowser
{
    /// <summary>
    /// Array-backed binary heap. The children of i are 2i+1 and 2i+2, and the parent is (i-1)/2.
    /// </summary>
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
        /// Capacity grows as 2n+1 (15, 31, 63…), so each resize adds one full tree level.
        /// </summary>
        private int capacity = 15;
        private int count = 0;

        protected BinaryHeap(HeapType d)
        {
            heapType = d;

            // Clear allocates the initial array. Without it the first Push would index an empty
            // array.
            this.Clear();
        }

        private T[] GetElements() => elements;

        private void SetElements(T[] d) => elements = d;

        public int GetCount() => count;

        private void SetCount(int d) => count = d;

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

        public void Push(T d)
        {
            if (this.GetCount() == capacity)
            {
                capacity = capacity * 2 + 1;
                var e = new T[capacity];
                Array.Copy(this.GetElements(), 0, e, 0, this.GetCount());
                this.SetElements(e);
            }

            this.GetElements()[this.GetCount()] = d;
            this.SetCount(this.GetCount() + 1);

            var o = this.GetCount() - 1;

            // Sift up: the element is swapped with its parent while it outranks it, and the loop
            // stops at the first parent it does not beat.
            while (o > 0)
            {
                var p = (o - 1) / 2;

                if (this.HasPriority(o, p))
                {
                    this.Swap(p, o);
                    o = p;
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

            var d = this.GetElements()[0];

            this.SetCount(this.GetCount() - 1);

            // The last element moves to the root and then sifts down.
            if (this.GetCount() > 0)
                this.Swap(0, this.GetCount());

            // The vacated slot is cleared so the heap holds no reference to the popped item.
            this.GetElements()[this.GetCount()] = default(T);

            var e = 0;

            while (true)
            {
                // Here left holds the best of e and its children. right and next are the left and
                // right child indices.
                var left = e;
                var right = e * 2 + 1;
                var next = e * 2 + 2;

                if (right < this.GetCount() && this.HasPriority(right, e))
                    left = right;

                if (next < this.GetCount() && this.HasPriority(next, left))
                    left = next;

                // Stops when neither child outranks the current slot.
                if (left == e)
                {
                    break;
                }
                else
                {
                    this.Swap(e, left);
                    e = left;
                }
            }

            return d;
        }

        public T Peek()
        {
            if (this.GetCount() == 0)
                throw new InvalidOperationException(a.af.푝푈());

            return this.GetElements()[0];
        }

        private bool HasPriority(int d, int e)
        {
            // Out-of-range indices never have priority, which lets callers probe children without
            // separate bounds checks.
            if (d >= this.GetCount() || e >= this.GetCount())
                return false;

            var result = this.GetElements()[d].CompareTo(this.GetElements()[e]);
            return (this.heapType == HeapType.Min && result < 0) || (this.heapType == HeapType.Max && result > 0);
        }

        private void Swap(int d, int e)
        {
            if (d == e)
                return;

            var o = this.GetElements()[d];
            this.GetElements()[d] = this.GetElements()[e];
            this.GetElements()[e] = o;
        }

        public override string ToString()
        {
            return string.Join(a.af.푝(), this.GetElements().Take(this.GetCount()));
        }
    }
}
