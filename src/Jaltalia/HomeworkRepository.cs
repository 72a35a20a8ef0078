using System.Collections.Generic;

namespace Jaltalia
{
    /// <summary>
    /// The homework list and the count of submitted homework, kept in the local files of
    /// HomeworkJson and SubmittedAllNumberJson.
    /// </summary>
    public sealed class HomeworkRepository
    {
        private IHomeworkRepositoryLocal _repositoryLocal;
        private ISubmittedAllNumberLocal _submittedAllNumberLocal;

        public HomeworkRepository()
        : this(new HomeworkJson(), new SubmittedAllNumberJson()) { }

        public HomeworkRepository(IHomeworkRepositoryLocal repositoryLocal, ISubmittedAllNumberLocal submittedAllNumberLocal)
        {
            this._repositoryLocal = repositoryLocal;
            this._submittedAllNumberLocal = submittedAllNumberLocal;
        }

        public void Clear()
        {
            _repositoryLocal.Clear();
        }

        public void SaveAll(List<Homework> list)
        {
            _repositoryLocal.SaveAll(list);
        }

        public List<Homework> Load()
        {
            return _repositoryLocal.Load();
        }

        /// <summary>
        /// Returns null when the bundle is not homework.
        /// </summary>
        public Homework Find(string questionBundleId)
        {
            return _repositoryLocal.Find(questionBundleId);
        }

        /// <summary>
        /// Overwrites the stored homework of the same homework_id.
        /// </summary>
        public void Update(Homework homework)
        {
            _repositoryLocal.Save(homework);
        }

        public void ClearSubmittedAllNumber()
        {
            _submittedAllNumberLocal.ClearSubmittedAllNumber();
        }

        public int LoadSubmittedAllNumber()
        {
            return _submittedAllNumberLocal.LoadSubmittedAllNumber();
        }

        public void SaveSubmittedAllNumber(int submittedAllNumber)
        {
            _submittedAllNumberLocal.SaveSubmittedAllNumber(submittedAllNumber);
        }

        public void UpdateSubmittedAllNumber(int submittedAllNumber)
        {
            _submittedAllNumberLocal.SaveSubmittedAllNumber(submittedAllNumber);
        }
    }
}
