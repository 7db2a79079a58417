/*
 * Min-ordered heap of comparable items; the base heap does the work, selected by HeapType.Min.
 */
using System;

namespace ModelBrowser.Components
{
    public class perMinHeap<T> : perBaseHeap<T> where T : IComparable<T>
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public perMinHeap() : base(HeapType.Min) { }
        #endregion
    }
}
