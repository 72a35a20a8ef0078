/*
 * Wraps the single integer field submitted_all_number.
 */
namespace Jaltalia
{
	public class SubmittedAllNumber
	{
		public int submitted_all_number;
	}
}
