/*
 * Builds a list-view entry from one Message. The constructor copies the message's identifiers,
 * question location names, question texts, open flag and body, using the body as the snippet. It
 * then parses the message's send time into sent_at.
 */
using System;

namespace Jaltalia.Messages
{
	/// <summary>
	/// 一覧表示用クラス
	/// </summary>
	public class Topic
	{
		public string top_message_id;
		public string sender_id;
		public string question_id;
		public bool is_original_question;
		public string block_name;
		public string chapter_name;
		public string section_name;
		public string term_name;
		public string[] question_texts;
		public string snippet;                     // 展開せずスニペット情報で代替する
		public DateTimeOffset sent_at;
		public bool opened;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="m"></param>
		public Topic(Message m)
		{
			top_message_id = m.id;
			sender_id = m.sender_id;
			question_id = m.question_id;
			is_original_question = m.is_original_question;
			block_name = m.block_name;
			chapter_name = m.chapter_name;
			section_name = m.section_name;
			term_name = m.term_name;
			question_texts = m.question_texts;
			snippet = m.body;
			opened = m.opened;

			// sent_at still holds default(DateTimeOffset), which is year 1 at offset zero, so any
			// later parsed time passes this test. Snippet is then set from the body again.
			// RoundtripKind keeps an explicit offset or a trailing "Z" in the string, and Parse
			// throws on a null or malformed value.
			if (DateTimeOffset.Parse(m.sent_at, null, System.Globalization.DateTimeStyles.RoundtripKind) > sent_at)
			{
				snippet = m.body;
				sent_at = DateTimeOffset.Parse(m.sent_at, null, System.Globalization.DateTimeStyles.RoundtripKind);
			}
		}
	}
}
