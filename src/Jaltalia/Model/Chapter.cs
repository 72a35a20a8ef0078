/*
 * Serializable chapter holding its sections, ordered by chapter_sort_order when a list of them is
 * sorted.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.Model
{
    [Serializable]
    public class Chapter : IComparable
    {
        public string chapter_id;
        public string chapter_name;
        public string sheet_id;
        public int chapter_sort_order;
        public List<Section> sections;
        /// <summary>
        /// False only for exactly one section whose id is "0"; an empty list or any other id gives
        /// true.
        /// </summary>
        public bool hasSection { get { return sections.Count == 1 && sections[0].section_id == "0" ? false : true; } }

        public int CompareTo(object obj)
        {
            var p = obj as Chapter;
            return this.chapter_sort_order.CompareTo(p.chapter_sort_order);
        }
    }

}
