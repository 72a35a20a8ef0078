/*
 * Plain data for one homework item: hierarchy identifiers, question bundle id, title, a deadline
 * string and whether it was submitted.
 */
namespace Jaltalia
{
    public class Homework
    {
        public string homework_id;
        public bool submitted;
        public string deadline;
        public string workbook_id;
        public string block_id;
        public string chapter_id;
        public string section_id;
        public string term_id;
        public string title;
        public string question_bundle_id;
    }
}
