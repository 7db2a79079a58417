/*
 * Max-ordered heap of comparable items; the base heap does the work, selected by HeapType.Max.
 */
using System;

namespace ModelBrowser.Components
{
    public class perMaxHeap<T> : perBaseHeap<T> where T : IComparable<T>
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public perMaxHeap() : base(HeapType.Max) { }
        #endregion
    }
}
