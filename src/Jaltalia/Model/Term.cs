/*
 * Serializable term, the leaf of the workbook tree, carrying its question bundle id, answer time,
 * map number, external link parameters and question lists; CompareTo uses term_sort_order, so
 * List.Sort orders terms ascending.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.Model
{
    [Serializable]
    public class Term : IComparable
    {
        public string term_id;
        public string term_name;
        public int term_sort_order;
        public Details details;
        public bool is_original_question_bundle;
        public string question_bundle_id;
        public AnswerTime answer_time;
        public int map_number;
        public ExternalLinkParams external_link_params;
        public List<QuestionGroups> question_groups;
        public List<Questions> questions;

        public int CompareTo(object obj)
        {
            var p = obj as Term;
            return this.term_sort_order.CompareTo(p.term_sort_order);
        }
    }
}
