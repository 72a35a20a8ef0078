/*
 * Persists LastLearnedQuestion records as one JSON file each under
 * persistentDataPath/LastLearnedQuestions/, named by question_bundle_id. Load returns them in
 * file-system order, and LastLearnedQuestionRepository sorts them by index. SaveAll only writes,
 * so stale files remain unless Clear is called first.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Jaltalia
{
    public sealed class LastLearnedQuestionJson : ILastLearnedQuestionRepositoryLocal
    {
        static string _path = Application.persistentDataPath + "/LastLearnedQuestions/";

        public LastLearnedQuestionJson()
        {
            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }
        }

        public void Clear()
        {
            string[] jsonFilePaths = Directory.GetFiles(_path, "*.json", SearchOption.AllDirectories);

            foreach (string jsonFilePath in jsonFilePaths)
            {
                File.Delete(jsonFilePath);
            }
        }

        public List<LastLearnedQuestion> Load()
        {
            List<LastLearnedQuestion> lastLearnedQuestionList = new List<LastLearnedQuestion>();
            // Subfolders are searched too, matching Clear.
            string[] paths = Directory.GetFiles(_path, "*.json", SearchOption.AllDirectories);
            foreach (string path in paths)
            {
                LastLearnedQuestion homework = JsonUtility.FromJson<LastLearnedQuestion>(
                    File.ReadAllText(path)
                );
                lastLearnedQuestionList.Add(homework);
            }

            return lastLearnedQuestionList;
        }

        public void SaveAll(List<LastLearnedQuestion> list)
        {
            foreach (LastLearnedQuestion item in list)
            {
                // Two items with the same question_bundle_id write to the same file, and the later
                // one wins.
                var filename = item.question_bundle_id;
                string path = _path + filename + ".json";
                string json = JsonUtility.ToJson(item);
                File.WriteAllText(path, json);
            }
        }
    }
}
