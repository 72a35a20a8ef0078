/*
 * Local lookup of a question bundle's stored data by its id.
 */
namespace Jaltalia
{
    public interface IQuestionBundleRepositoryLocal
    {
        QuestionBundleData Find(string questionBundleId);
    }
}
