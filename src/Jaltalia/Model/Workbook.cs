/*
 * Serializable root of the study data: workbook fields plus its blocks, which the Toc.Workbook
 * view sorts, not this class.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.Model
{
    [Serializable]
    public class Workbook
    {
        public string workbook_id;
        public string workbook_name;
        public string answer_input_method;
        public bool has_memo;
        public string created_at;
        public string workbook_image_url;
        public string updated_at;
        public int workbook_sort_order;
        public List<Block> blocks;
    }
}
