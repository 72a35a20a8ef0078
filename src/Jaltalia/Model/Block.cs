/*
 * Serializable block of a workbook holding its chapters; CompareTo compares block_sort_order, so
 * List.Sort puts blocks in ascending sort order.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.Model
{
    [Serializable]
    public class Block : IComparable
    {
        public string block_id;
        public string block_name;
        public int block_sort_order;
        public List<Chapter> chapters;

        public int CompareTo(object obj)
        {
            var p = obj as Block;
            return this.block_sort_order.CompareTo(p.block_sort_order);
        }
    }
}
