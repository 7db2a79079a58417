/*
 * Min and max heap types that only pick the ordering passed to perBaseHeap's constructor.
 */
using System;

namespace ModelBrowser.Components
{
  public class perMinHeap<T> : perBaseHeap<T> where T : IComparable<T>
  {
    public perMinHeap() : base(HeapType.Min)
    { }
  }

  public class perMaxHeap<T> : perBaseHeap<T> where T : IComparable<T>
  {
    public perMaxHeap() : base(HeapType.Max)
    { }
  }
}
