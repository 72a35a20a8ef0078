/*
 * Loads and saves two sheet collections held in ScriptableObjects from Resources. The sheets live
 * in sheets.json and the unsent sheets in unsendsheets.json, both under JaltaliaPath.SheetsPath().
 * Each load first resets its collection to an empty list, so a missing directory or file leaves it
 * empty instead of keeping earlier data.
 */
using UnityEngine;
using System.IO;
using Jaltalia;

public class LoadAndSaveSheets : MonoBehaviour
{

    public SheetsSO sheetsSO;
    public SendSheetsSo sendSheetsSo;

    public void LoadFromJson()
    {
        // load data from json
        sheetsSO = UnityEngine.Resources.Load<SheetsSO>("ScriptableObject/Sheets");

        sheetsSO.sheets = new Sheets();
        sheetsSO.sheets.sheets = new System.Collections.Generic.List<Sheet>();

        string path = JaltaliaPath.SheetsPath() + "sheets.json";

        // jsonファイルが存在しなかったら
        if (!System.IO.Directory.Exists(JaltaliaPath.SheetsPath()))
        {
            System.IO.Directory.CreateDirectory(JaltaliaPath.SheetsPath());
        }
        if (!File.Exists(path))
        {
            return;
        }

        string dataString = File.ReadAllText(path);
        sheetsSO.sheets = JsonUtility.FromJson<Sheets>(dataString);
    }

    public void SaveToJson()
    {
        // Loads the asset again into a local variable instead of using the sheetsSO field.
        SheetsSO sheetsSO = UnityEngine.Resources.Load<SheetsSO>("ScriptableObject/Sheets");

        string path = JaltaliaPath.SheetsPath() + "sheets.json";
        System.IO.File.WriteAllText(path, JsonUtility.ToJson(sheetsSO.sheets), System.Text.Encoding.UTF8);
    }

    public void LoadFromJsonSendSheets()
    {
        sendSheetsSo = UnityEngine.Resources.Load<SendSheetsSo>("ScriptableObject/SendSheets");
        sendSheetsSo.sheets = new Sheets();
        sendSheetsSo.sheets.sheets = new System.Collections.Generic.List<Sheet>();

        string dataString = "";
        string path = JaltaliaPath.SheetsPath() + "unsendsheets.json";

        // Unlike LoadFromJson, this returns without creating the directory when it is absent.
        if (!System.IO.Directory.Exists(Application.persistentDataPath + "/Sheets"))
        {
            return;
        }
        if (!File.Exists(path))
        {
            return;
        }
        dataString = File.ReadAllText(path);
        sendSheetsSo.sheets = JsonUtility.FromJson<Sheets>(dataString);
    }

    public void SaveToJsonSendSheets()
    {
        string path = JaltaliaPath.SheetsPath() + "unsendsheets.json";
        // Writes from the sendSheetsSo field, so it relies on that field having been set, for
        // example by LoadFromJsonSendSheets.
        System.IO.File.WriteAllText(path, JsonUtility.ToJson(sendSheetsSo.sheets), System.Text.Encoding.UTF8);
    }

    private void OnDestroy()
    {

    }
}
