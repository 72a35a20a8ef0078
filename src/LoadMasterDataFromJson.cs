/*
 * Rebuilds the workbook list in the Workbooks ScriptableObject from the .json files in
 * JaltaliaPath.ListPath(), creating the directory when it is missing. Each included file is parsed
 * as one Workbook and appended in the order Directory.GetFiles returns, which is not guaranteed to
 * be sorted.
 */
using UnityEngine;
using System.IO;
using Jaltalia;
using Jaltalia.Model;

public class LoadMasterDataFromJson : MonoBehaviour
{

    /// <summary>
    /// マスターデータを jsonから読み込む
    /// </summary>
    public void LoadFromJson()
    {
        WorkbooksScriptableObject data = UnityEngine.Resources.Load<WorkbooksScriptableObject>("ScriptableObject/Workbooks");
        // The list is replaced on every call, so reloading discards the workbooks loaded earlier.
        data.books = new System.Collections.Generic.List<Workbook>();

        // jsonファイルが存在しなかったら
        if (!Directory.Exists(JaltaliaPath.ListPath()))
        {
            Directory.CreateDirectory(JaltaliaPath.ListPath());
        }

        //jsonファイルの取得
        string[] Paths = Directory.GetFiles(JaltaliaPath.ListPath(), "*.json");

        foreach (string path in Paths)
        {
            //jsonファイルのファイル名の先頭文字が先頭文字以下のファイルをの場合は読み込まない
            //この処理は特定のファイルを読み込ませないために記載
            string fileName = Path.GetFileName(path);

            //jsonファイルのファイル名の先頭文字が先頭文字以下のファイルをの場合は読み込まない
            if (fileName.Substring(0, 1) == "_"
                || fileName.Substring(0, 1) == "#")
            {
                // DB側に依存するため、このままにしておきます。
                continue;
            }

            // Files whose names start with _ or # are skipped above; each remaining file is read
            // as a single Workbook object.
            string dataString = File.ReadAllText(path);
            Workbook jsonDataBook = new Workbook();
            jsonDataBook = JsonUtility.FromJson<Workbook>(dataString);
            data.books.Add(jsonDataBook);
        }
    }
}
