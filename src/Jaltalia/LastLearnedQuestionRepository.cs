/*
 * Keeps a short most-recent list of learned questions on top of a local store, with the newest at
 * index 0. Load sorts by the stored index, keeps at most _max entries, and drops entries whose
 * term the logged-in user does not hold. Save rebuilds the whole list, then clears storage and
 * rewrites it with fresh indexes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia
{
    public sealed class LastLearnedQuestionRepository
    {
        private ILastLearnedQuestionRepositoryLocal _repositoryLocal;
        /// <summary>
        /// The list size limit, shared by Load, Save and SaveAll.
        /// </summary>
        static int _max = 3;

        public LastLearnedQuestionRepository()
        : this(new LastLearnedQuestionJson()) { }

        public LastLearnedQuestionRepository(ILastLearnedQuestionRepositoryLocal repositoryLocal)
        {
            this._repositoryLocal = repositoryLocal;
        }

        public void Clear()
        {
            _repositoryLocal.Clear();
        }
        public List<LastLearnedQuestion> Load()
        {
            var list = _repositoryLocal.Load()
                .OrderBy(x => x.index)
                .Take(_max)
                .ToList();

            //アカウント切り替え等を想定し、ログインユーザーが保持してない場合は除く
            list.RemoveAll(x => !Login.TermExists(x.workbook_id, x.block_id, x.chapter_id, x.section_id, x.term_id));

            return list;
        }

        public void Save(LastLearnedQuestion item)
        {
            List<LastLearnedQuestion> list = Load();
            list.RemoveAll(x => x.question_bundle_id == item.question_bundle_id);

            // 最大件数を超える場合は削除
            while (list.Count() >= _max)
            {
                // With a full list of A, B, C and a new item D, C is removed from the end and D is
                // inserted in front, giving D, A, B.
                var target = list.Find(x => x.question_bundle_id == item.question_bundle_id);
                if (target != null)
                    list.Remove(target);
                else
                    list.RemoveAt(list.Count() - 1);
            }
            // 先頭に追加
            list.Insert(0, item);

            // Files are named by question_bundle_id, so clearing first keeps entries that fell off
            // the list from surviving on disk.
            Clear();
            SaveAll(list);
        }

        public void SaveAll(List<LastLearnedQuestion> list)
        {
            list = list.Take(_max).ToList();
            // Indexes are renumbered 0, 1, 2 in list order, so Load's OrderBy restores this order.
            foreach (var (x, i) in list.Select((x, i) => (x, i)))
            {
                x.index = i;
            }
            _repositoryLocal.SaveAll(list);
        }
    }
}
