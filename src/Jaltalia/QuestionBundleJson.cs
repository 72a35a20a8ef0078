/*
 * Reads a QuestionBundleData from QuestionBundle/<id>.json and returns null when that file does
 * not exist. The constructor creates the folder if needed.
 */
using System.IO;
using UnityEngine;

namespace Jaltalia
{
    public class QuestionBundleJson : IQuestionBundleRepositoryLocal
    {
        static string _path = Application.persistentDataPath + "/QuestionBundle/";
        public QuestionBundleJson()
        {
            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }
        }

        public QuestionBundleData Find(string questionBundleId)
        {
            var path = _path + questionBundleId + ".json";
            if (!File.Exists(path))
            {
                return null;
            }
            var json = File.ReadAllText(path);
            // The file is deserialized in full on every call, with no caching.
            return JsonUtility.FromJson<QuestionBundleData>(json);
        }
    }
}
