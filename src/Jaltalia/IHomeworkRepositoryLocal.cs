using System.Collections.Generic;

namespace Jaltalia
{
    /// <summary>
    /// The local store behind HomeworkRepository (HomeworkJson: one file per homework).
    /// </summary>
    public interface IHomeworkRepositoryLocal
    {
        void Clear();
        Homework Find(string questionBundleId);
        List<Homework> Load();
        void Save(Homework homework);
        void SaveAll(List<Homework> list);
    }
}
