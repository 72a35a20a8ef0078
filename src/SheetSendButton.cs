/*
 * Saves the answers typed into the open sheet form and posts the whole pending send queue to the
 * server. Send copies the non-teacher form values into the sheet, upserts the sheet into the queue
 * asset and calls Api. The response callbacks merge the queue back into the main sheet asset and
 * persist both. SheetId must be set before Send runs, as SheetInitializer does.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Jaltalia;
using System;
using TMPro;
using UnityEngine.UI;

public class SheetSendButton : MonoBehaviour {

	private WorkbooksManager manager;
	[SerializeField] private GameObject commonDialog;
	private CommonDialog ca;
	private string sheetId;
	private LoadAndSaveSheets sheetloader;
	// Use this for initialization
	void Start () {
        manager = FindObjectOfType<WorkbooksManager>();
		ca = commonDialog.GetComponent<CommonDialog>();
		sheetloader = GameObject.Find("WorkbooksManager").GetComponent<LoadAndSaveSheets>();
	}
	public string SheetId{
        get{ return sheetId; } 
        set{ sheetId = value; }
    }

	/// <summary>
	///フォームに入力された情報を送信し、SheetTeacherInput以外の入力内容をsendSheetsSOへ格納する。
	/// </summary>
    public void Send() {
		var s = sheetloader.sheetsSO;
		// FormSetting components come back in hierarchy order, which is the order in which
		// SheetInitializer created the rows.
		var formSettings = GameObject.Find("SheetCanvas").GetComponentsInChildren<FormSetting>().ToList();
		formSettings.RemoveAll(x => x.Type == FormSetting.FormType.Teacher);
        var targetsheet = s.sheets.sheets.Find(x => x.id == SheetId) ?? sheetloader.sendSheetsSo.sheets.sheets.Find(x => x.id == SheetId);
        // The sheet is taken out of sheetsSO here and added back once the server answers. On a
        // network failure it stays only in sendSheetsSO.
        s.sheets.sheets.Remove(targetsheet);
        // The outlook and review lists are replaced, so their length follows the number of rows on
        // screen.
        targetsheet.student_input.outlook_student_inputs = formSettings.Where(x=>x.Type == FormSetting.FormType.Outlook).Select(x => x.gameObject.GetComponent<TMP_InputField>().text).ToList();
        targetsheet.student_input.review_student_inputs = formSettings.Where(x=>x.Type == FormSetting.FormType.Review).Select(x => x.gameObject.GetComponent<TMP_InputField>().text).ToList();
		var contentFormSettings = formSettings.Where(x=> x.Type == FormSetting.FormType.ContentOutlook || x.Type == FormSetting.FormType.ContentReview);
		var settingList = contentFormSettings.ToList();
		var contentList = contentFormSettings.Select(x => x.gameObject.GetComponent<TMP_InputField>().text).ToList();
		int index = -1;
		// Each stored content entry takes two consecutive form values, outlook then review.
		// Example: two contents give types [ContentOutlook, ContentReview, ContentOutlook,
		// ContentReview]; entry 0 reads positions 0 and 1, and entry 1 reads 2 and 3. A value is
		// written only when the type at its position matches, and the list must hold two entries
		// per content.
		targetsheet.student_input.content_student_inputs.ForEach(x => {
			index++;
			if(settingList[index].Type == FormSetting.FormType.ContentOutlook){
				x.outlook = contentList[index];
			}
			index++;
			if(settingList[index].Type == FormSetting.FormType.ContentReview){
				x.review = contentList[index];
			}
		});
		// Upsert by id: an older queued copy of the same sheet is replaced, so the queue holds one
		// entry per id.
		if(!(sheetloader.sendSheetsSo.sheets.sheets.Exists(x => x.id == targetsheet.id))){
			sheetloader.sendSheetsSo.sheets.sheets.Add(targetsheet);
		}
		else{
			sheetloader.sendSheetsSo.sheets.sheets.Remove(sheetloader.sendSheetsSo.sheets.sheets.Find(x => x.id == targetsheet.id));
			sheetloader.sendSheetsSo.sheets.sheets.Add(targetsheet);
		}
		Api();
    }
    public void Api() {
        var once = new AccessToken();
        once.load();

        Api api = new Api();
        // The body is every queued sheet, not only the one just edited.
        api.Call(ApiCode.SHEETS_SEND, "POST",
            JsonUtility.ToJson(sheetloader.sendSheetsSo.sheets), SendSuccess, SendFailed, once, null);
    }

	public void SendSuccess(JsonNode json, string responseText = null)
	{
		// Only a code of "1" counts as accepted; the queued sheets then replace their stored
		// versions, the queue is emptied and both assets are saved.
		if(json["code"].GetString() == "1")
		{
			var s = sheetloader.sheetsSO;
			var ss = sheetloader.sendSheetsSo;
			foreach(var id in ss.sheets.sheets){
				if(s.sheets.sheets.Exists(x => x.id == id.id)){
					s.sheets.sheets.Remove(s.sheets.sheets.Find(x => x.id == id.id));
				}
			}
			s.sheets.sheets.AddRange(ss.sheets.sheets);
			ss.sheets.sheets.Clear();

			var loader = FindObjectOfType<LoadAndSaveSheets>();
			loader.SaveToJson();
			loader.SaveToJsonSendSheets();
			ca.initialize(
				"データを送信しました。",
				"OK",
				AfterSendSuccess,
				null, null, true);
		}
		else
		{
			// A rejected send throws away the queue. The queued sheets are put back
			// into sheetsSO first.
			var s = sheetloader.sheetsSO;
			var ss = sheetloader.sendSheetsSo;
			s.sheets.sheets.RemoveAll(x => ss.sheets.sheets.Exists(y => y.id == x.id));
			s.sheets.sheets.AddRange(ss.sheets.sheets);
			sheetloader.sendSheetsSo.sheets.sheets.Clear();
			var loader = FindObjectOfType<LoadAndSaveSheets>();
			loader.SaveToJson();
			loader.SaveToJsonSendSheets();

			ca.initialize(
			"送信に失敗しました。",
			"OK",
			AfterSendSuccess,
			null, null, true);
		}
	}
    /// <summary>
    /// Only the queue is saved here, so the edited sheet stays queued for the next send and
    /// SheetInitializer finds it there.
    /// </summary>
    public void SendFailed(string responseText)
	{
		var loader = FindObjectOfType<LoadAndSaveSheets>();
		loader.SaveToJsonSendSheets();
		ca.initialize(
			"送信に失敗しました。インターネット接続を確認してください。",
			"OK",
			AfterSendFailed,
			null, null, true);
	}
    /// <summary>
    /// Closes the sheet canvas, resets its scroll to the top and turns back on the workbook scroll
    /// that SheetButton.OpenSheetModal turned off.
    /// </summary>
    public void AfterSendSuccess() {
        GameObject.Find("SheetCanvas").GetComponent<Canvas>().enabled = false;
        GameObject.Find("SheetContent").transform.Find("Scroll View").gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        BlocksList.Instance.SetCurrentWorkbookScrollActive(true);
	}
    public void AfterSendFailed() {
		GameObject.Find("SheetCanvas").GetComponent<Canvas>().enabled = false;
		GameObject.Find("SheetContent").transform.Find("Scroll View").gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
		BlocksList.Instance.SetCurrentWorkbookScrollActive(true);
	}

	void OnDestroy()
	{
		manager=null;
		commonDialog=null;
		ca=null;
		sheetId=null;
		sheetloader=null;
	}
}
