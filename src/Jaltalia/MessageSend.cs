/*
 * Plain payload for sending a message about a question.
 */
namespace Jaltalia
{
    public class MessageSend 
    {
        public string question_id;
        public bool is_original_question;
        public int message_type;
        public string body;
    }
}
