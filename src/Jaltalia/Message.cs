/*
 * Serializable message about a question, carrying the sender, send time, body and an opened flag,
 * with a chronological comparison.
 */
using System;

namespace Jaltalia
{
    [Serializable]
    public class Message 
    {
        public string id;
        public string block_name;
        public string chapter_name;
        public string section_name;
        public string term_name;

        public bool is_original_question;
        public string question_id;
        public string[] question_texts;
        public bool is_latex;

        public int message_type;
        public string sender_id;
        public string sender_name;
        public string sent_at;
        public string body;
        public bool opened;

        /// <summary>
        /// Returns 1 if this message was sent after m, -1 if before and 0 if at the same instant,
        /// so sorting with it puts the oldest first; a sent_at that does not parse throws.
        /// </summary>
        public int compare(Message m) 
        {
            DateTimeOffset mdt = DateTimeOffset.Parse(m.sent_at);
            DateTimeOffset thisdt = DateTimeOffset.Parse(this.sent_at);
            if (mdt < thisdt) return 1;
            if (mdt > thisdt) return -1;
            return 0;
        }
    }
}
