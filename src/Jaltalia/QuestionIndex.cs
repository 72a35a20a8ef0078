/*
 * Plain data locating one question: an id and a name at each hierarchy level, plus bundle id,
 * question number and two raw string fields.
 */
namespace Jaltalia
{
	public class QuestionIndex
	{
		public string workbook_id;
		public string workbook_name;
		public string block_id;
		public string block_name;
		public string chapter_id;
		public string chapter_name;
		public string section_id;
		public string section_name;
		public string term_id;
		public string term_name;
		public bool is_original_question_bundle;
		public string question_bundle_id;
		public int question_number;
		public string external_link_params;
		public string questions;
	}
}
