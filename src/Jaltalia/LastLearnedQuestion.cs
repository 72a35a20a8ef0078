/*
 * Plain data locating a question by its hierarchy identifiers, bundle id, title and index.
 */
namespace Jaltalia
{
	public class LastLearnedQuestion
	{
		public string workbook_id;
		public string block_id;
		public string chapter_id;
		public string section_id;
		public string term_id;
		public string title;
		public string question_bundle_id;
		public int index;
	}
}
