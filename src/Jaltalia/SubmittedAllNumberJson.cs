/*
 * Keeps a single count in SubmittedAllNumber/data.json. Save writes the JSON text by hand. Load
 * reads each top-level .json file and returns the value from the last one read, or 0 when there
 * are none. Clear deletes all .json files, so a later Load returns 0.
 */
using System.IO;
using UnityEngine;

namespace Jaltalia
{
    public sealed class SubmittedAllNumberJson : ISubmittedAllNumberLocal
    {
        static string _path = Application.persistentDataPath + "/SubmittedAllNumber/";
        static string _fileName = "data";
        public SubmittedAllNumberJson()
        {
            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }
        }

        public void ClearSubmittedAllNumber()
        {
            string[] jsonFilePaths = Directory.GetFiles(_path, "*.json", SearchOption.AllDirectories);

            foreach (string jsonFilePath in jsonFilePaths)
            {
                File.Delete(jsonFilePath);
            }
        }
        public int LoadSubmittedAllNumber()
        {

            int submitted_all_number = 0;
            string[] paths = Directory.GetFiles(_path, "*.json", SearchOption.TopDirectoryOnly);
            foreach (string path in paths)
            {
                SubmittedAllNumber stamp = JsonUtility.FromJson<SubmittedAllNumber>(
                    File.ReadAllText(path)
                );
                // Each file read overwrites the previous value. With only data.json present, this
                // is that file's number.
                submitted_all_number = stamp.submitted_all_number;
            }

            return submitted_all_number;
        }

        public void SaveSubmittedAllNumber(int submittedAllNumber)
        {
            string path = _path + _fileName + ".json";
            // The doubled braces are escaped literals, so 5 produces {"submitted_all_number":5}.
            // That key matches what Load reads into SubmittedAllNumber.
            string json = $"{{\"submitted_all_number\":{submittedAllNumber}}}";
            File.WriteAllText(path, json);
        }
    }
}
