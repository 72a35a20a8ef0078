/*
 * Looks up a workbook's name from List/_<id>.json and returns null when the file is missing. It
 * parses the file through JsonNode instead of a typed class.
 */
using System.IO;
using UnityEngine;

namespace Jaltalia
{
    public sealed class WorkbookJson : IWorkbookRepositoryLocal
    {
        static string _path = Application.persistentDataPath + "/List/";
        public WorkbookJson()
        {
            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }
        }
        public string GetWorkbookName(string workbookId)
        {
            // For example, workbookId "w1" maps to List/_w1.json, with an underscore before the
            // id.
            string path = _path + "_" + workbookId + ".json";
            if (!File.Exists(path))
            {
                return null;
            }
            string workbook_name = JsonNode.Parse(File.ReadAllText(path))["workbook_name"].GetString();
            return workbook_name;
        }
    }
}
