/*
 * Local store of the last learned questions: clear them, load them, or replace all.
 */
using System.Collections.Generic;

namespace Jaltalia
{
    public interface ILastLearnedQuestionRepositoryLocal
    {
        void Clear();
        List<LastLearnedQuestion> Load();
        void SaveAll(List<LastLearnedQuestion> list);
    }
}
