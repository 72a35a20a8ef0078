/*
 * Local store of the submitted-homework count behind HomeworkRepository's count methods.
 */
namespace Jaltalia
{
    public interface ISubmittedAllNumberLocal
    {
        void ClearSubmittedAllNumber();
        int LoadSubmittedAllNumber();
        void SaveSubmittedAllNumber(int submittedAllNumber);
    }
}
