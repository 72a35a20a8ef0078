/*
 * Stores each Homework as its own JSON file under persistentDataPath/Homeworks/, named by
 * homework_id. Save overwrites the file for that id, and Remove deletes it if present. Find and
 * Load read every top-level .json file and deserialize it, while Clear also deletes .json files in
 * subfolders.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Jaltalia
{
    public sealed class HomeworkJson : IHomeworkRepositoryLocal
    {
        /// <summary>
        /// Static, so the path is built once when the type is first used. Every instance shares it.
        /// </summary>
        static string _path = Application.persistentDataPath + "/Homeworks/";
        public HomeworkJson()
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

        public Homework Find(string questionBundleId)
        {
            var paths = Directory.GetFiles(_path, "*.json");
            foreach (string path in paths)
            {
                Homework homework = JsonUtility.FromJson<Homework>(File.ReadAllText(path));
                // The file order from GetFiles is not guaranteed. If two homeworks share a
                // question_bundle_id, which of them is returned is unspecified.
                if (homework.question_bundle_id == questionBundleId)
                {
                    return homework;
                }
            }
            return null;

        }

        public List<Homework> Load()
        {
            List<Homework> homeworkList = new List<Homework>();
            var paths = Directory.GetFiles(_path, "*.json");
            foreach (string path in paths)
            {
                Homework homework = JsonUtility.FromJson<Homework>(File.ReadAllText(path));
                homeworkList.Add(homework);
            }
            return homeworkList;
        }

        public void Remove(Homework homework)
        {
            // The name must match the one built in Save. For example, homework_id "h1" maps to
            // Homeworks/h1.json.
            string path = _path + homework.homework_id + ".json";
            if (File.Exists(path))
            {
                // A missing file is skipped quietly rather than treated as an error.
                File.Delete(path);
            }
        }

        public void Save(Homework homework)
        {
            string path = _path + homework.homework_id + ".json";
            string json = JsonUtility.ToJson(homework);
            File.WriteAllText(path, json);
        }

        public void SaveAll(List<Homework> list)
        {
            foreach (Homework item in list)
            {
                Save(item);
            }
        }
    }
}
