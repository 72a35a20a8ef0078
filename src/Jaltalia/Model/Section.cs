/*
 * Serializable section holding its terms and a sheet id; CompareTo uses section_sort_order, so
 * sorting a list orders sections by that number.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.Model
{
    [Serializable]
    public class Section : IComparable
    {
        public string section_id;
        public string section_name;
        public string sheet_id;
        public int section_sort_order;
        public List<Term> terms;

        public int CompareTo(object obj)
        {
            var p = obj as Section;
            return this.section_sort_order.CompareTo(p.section_sort_order);
        }
    }
}
