/*
 * Builds the on-screen form for one sheet id. Start takes the shared sheet assets from
 * LoadAndSaveSheets, finds the fixed UI nodes by hierarchy path and loads the row prefabs from
 * Resources. FormInitialize then clears earlier rows, fills the headings and creates outlook,
 * content and review rows plus any teacher comment rows, spreading the work over frames with
 * yields. SheetSendButton.Send later reads the rows back in the order they are created here, so
 * the two must stay in step. Start must have run before FormInitialize is started.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine.UI;

public class SheetInitializer : MonoBehaviour {

    private WorkbooksManager manager;
	[SerializeField] private SheetsSO sheetsSO;
	private SendSheetsSo sendSheetsSO;
	private Sheet sheetData;
	private Transform content;
	[SerializeField] private GameObject outlookPrefab;
	[SerializeField] private GameObject reviewPrefab;
	[SerializeField] private GameObject contentPrefab;
	private SheetSendButton sendButton;
	[SerializeField] private GameObject formPrefab;
	[SerializeField] private GameObject contentFormPrefab;
	private Transform outlookFormList, contentFormList, reviewFormList;
	private Text subTitle;
	private TMP_Text questionHeaderText,questionText,outlookHeadingText,contentHeadingText,reviewHeadingText;
	// Use this for initialization
	void Start () {
		var loader = GameObject.Find("WorkbooksManager").GetComponent<LoadAndSaveSheets>();
		// Both assets come from the loader, replacing any value set on the serialized field, so
		// this component reads and writes the same instances as SheetSendButton.
		sheetsSO = loader.sheetsSO;
		sendSheetsSO = loader.sendSheetsSo;
        // GameObject.Find only sees active objects, so SheetCanvas and this path must exist and be
        // active when Start runs; a renamed node makes the following lookups throw.
        content = GameObject.Find("SheetCanvas/SheetBackgroundPanel/SheetPanel/SheetLayoutPanel").
				transform.Find("SheetContent/Scroll View/Viewport/Content");
        
        sendButton = content.Find("Panel/Button").gameObject.GetComponent<SheetSendButton>();
        outlookFormList = content.Find("OutlookParts/Panel/Panel2");
        contentFormList = content.Find("ContentParts/Panel/Panel2");
        reviewFormList = content.Find("ReviewParts/Panel/Panel2");
        manager = FindObjectOfType<WorkbooksManager>();

        subTitle = GameObject.Find("SheetCanvas/SheetBackgroundPanel/SheetPanel/SheetLayoutPanel").
                transform.Find("SheetHeader/SheetSectionName").gameObject.GetComponent<Text>();
        questionHeaderText = content.Find("OutlookParts/OutlookHeaderPanel/QuestionHeaderText").gameObject.GetComponent<TMP_Text>();
        questionText = content.Find("OutlookParts/OutlookHeaderPanel/QuestionText").gameObject.GetComponent<TMP_Text>();
        outlookHeadingText = content.Find("OutlookParts/Panel/OutlookHeadingText").gameObject.GetComponent<TMP_Text>();
        contentHeadingText = content.Find("ContentParts/Panel/ContentsHeadingText").gameObject.GetComponent<TMP_Text>();
        reviewHeadingText = content.Find("ReviewParts/Panel/ReviewHeadingText").gameObject.GetComponent<TMP_Text>();

		
        // These loads replace whatever prefabs were assigned in the inspector.
        outlookPrefab = (GameObject)Resources.Load("Prefabs/List/SheetParts/OutlookParts");
		contentPrefab = (GameObject)Resources.Load("Prefabs/List/SheetParts/ContentParts");
		reviewPrefab =  (GameObject)Resources.Load("Prefabs/List/SheetParts/ReviewParts");
		contentFormPrefab = (GameObject)Resources.Load("Prefabs/List/SheetParts/ContentFormPairPanel");
		formPrefab = (GameObject)Resources.Load("Prefabs/List/SheetParts/FormPairPanel");
	
	}
	/// <summary>
	/// Removes only children whose name contains "Clone", the suffix Unity gives instantiated
	/// copies, so each list's static children stay. Destroy takes effect after the current frame's
	/// update, so childCount and the indices stay stable during the loop.
	/// </summary>
	private void DestroyChildren(Transform parent)
    {
		for(int i=0; i<parent.childCount; i++) {
			var obj = parent.GetChild(i);
			if(obj.gameObject.name.Contains("Clone")){
				Destroy(obj.gameObject);
				obj = null;
			}
		}
    }

    public IEnumerator FormInitialize(string id)
    {
		yield return null;
        // Looks up the stored sheet first, then prefers a copy still waiting in the send queue, so
        // unsent answers are shown; after a network failure the sheet exists only in the queue.
        sheetData = sheetsSO.sheets.sheets.Find(x => x.id == id);
        if(sendSheetsSO.sheets.sheets.Count > 0)
        {
			var tmpSheetData = sendSheetsSO.sheets.sheets.Find(x => x.id == id);
			if(tmpSheetData != null){
				sheetData = tmpSheetData;
			}
        }
		// Padding must happen before the row loops, which index the answer and comment lists by
		// heading position.
		sheetData.Initialize();
		var readOnlyStatus = sheetData.GetReadonlyStatus();

		yield return null;
        DestroyChildren(outlookFormList);
        DestroyChildren(contentFormList);
        DestroyChildren(reviewFormList);
        subTitle.text = sheetData.sheet_base.title;
        // Tells the send button which sheet the visible form belongs to.
        sendButton.SheetId = id;
		yield return null;

		questionHeaderText.text = sheetData.sheet_base.question_heading;
		questionText.text = sheetData.sheet_base.question;
		outlookHeadingText.text = sheetData.sheet_base.outlook_heading;
		contentHeadingText.text = sheetData.sheet_base.contents_heading;
		reviewHeadingText.text = sheetData.sheet_base.review_heading;

		yield return null;
		// Entry 0 is the outlook flag; all outlook rows share it.
		bool readOnly = readOnlyStatus[0];
		int index = -1;
        foreach(string s in sheetData.sheet_base.outlook_form_headings){
			index++;
			var inst = Instantiate(formPrefab, outlookFormList);
			inst.GetComponentsInChildren<TMP_Text>()[0].text = s;
			// Assumes outlook_student_inputs has at least as many entries as there are headings.
			inst.GetComponentsInChildren<TMP_InputField>()[0].text = sheetData.student_input.outlook_student_inputs[index];
			FormSetting formSetting = inst.GetComponentInChildren<FormSetting>();
			formSetting.Init(readOnly);
			formSetting.Type = FormSetting.FormType.Outlook;
			yield return null;
		}
		yield return null;
		// A teacher row is added only when the comment is neither null nor empty.
		if(sheetData.teacher_input.outlook_teacher_input != null && sheetData.teacher_input.outlook_teacher_input != ""){
			var inst = Instantiate(formPrefab, outlookFormList);
			var textObj = inst.GetComponentsInChildren<TMP_Text>()[0];
			textObj.text = sheetData.sheet_base.teacher_input_outlook_heading;
			textObj.fontStyle = FontStyles.Bold;
			inst.GetComponentsInChildren<TMP_InputField>()[0].text = sheetData.teacher_input.outlook_teacher_input;
			inst.GetComponentInChildren<FormSetting>().InitTeacherForm();
		}

		index = -1;
		// Each content gets one pair panel whose FormSetting components are typed outlook then
		// review, the order Send uses to pair them back up.
		foreach(Sheet.SheetBase.Content c in sheetData.sheet_base.contents){
			index++;
			var inst = Instantiate(contentFormPrefab,contentFormList);
			inst.GetComponentsInChildren<TMP_Text>()[0].text = c.content_question_heading;
			inst.GetComponentsInChildren<TMP_Text>()[1].text = c.content_question;
			inst.GetComponentsInChildren<TMP_Text>()[2].text = c.content_outlook_heading;
			inst.GetComponentsInChildren<TMP_Text>()[2].fontStyle = FontStyles.Bold;
			inst.GetComponentsInChildren<TMP_Text>()[4].text = c.content_review_heading;
			inst.GetComponentsInChildren<TMP_Text>()[4].fontStyle = FontStyles.Bold;
			// Text slots 0, 1, 2 and 4 are set; slot 3 keeps what the prefab has.
			var headings = inst.GetComponentsInChildren<TMP_Text>();
			headings[0].text = c.content_question_heading;
			headings[1].text = c.content_question;
			headings[2].text = c.content_outlook_heading;
			headings[2].fontStyle = FontStyles.Bold;
			headings[4].text = c.content_review_heading;
			headings[4].fontStyle = FontStyles.Bold;
			var forms = inst.GetComponentsInChildren<TMP_InputField>();
			forms[0].text = sheetData.student_input.content_student_inputs[index].outlook;
			forms[1].text = sheetData.student_input.content_student_inputs[index].review;
			var formType = inst.GetComponentsInChildren<FormSetting>();
			formType[0].Type = FormSetting.FormType.ContentOutlook;
			formType[1].Type = FormSetting.FormType.ContentReview;
			// index + 1 skips the outlook flag at position 0, so content 0 uses flag 1.
			formType[0].Init(readOnlyStatus[index + 1]);
			formType[1].Init(readOnlyStatus[index + 1]);
			yield return null;
			// teacher_input_content_headings needs an entry for every content that has a comment;
			// an empty heading is replaced by a fixed label.
			if(sheetData.teacher_input.content_teacher_inputs[index] != null && sheetData.teacher_input.content_teacher_inputs[index] != ""){
				var teacherInst = Instantiate(formPrefab,contentFormList);
				var texts = teacherInst.GetComponentsInChildren<TMP_Text>();
				if(sheetData.sheet_base.teacher_input_content_headings[index] == "")
				{
					texts[0].text = "先生のコメント";
				}
				else
				{
					texts[0].text = sheetData.sheet_base.teacher_input_content_headings[index];
				}
				texts[0].fontStyle = FontStyles.Bold;
        		teacherInst.GetComponentsInChildren<TMP_InputField>()[0].text = sheetData.teacher_input.content_teacher_inputs[index];
				teacherInst.GetComponentInChildren<FormSetting>().InitTeacherForm();
			}
			yield return null;
		}

		index = -1;
        // The last flag belongs to the review section.
        readOnly = readOnlyStatus[readOnlyStatus.Count - 1];
        foreach(string s in sheetData.sheet_base.review_form_headings){
			index++;
			var inst = Instantiate(formPrefab, reviewFormList);
			var form = inst.GetComponentInChildren<FormSetting>();
			inst.GetComponentsInChildren<TMP_Text>()[0].text = s;
			inst.GetComponentsInChildren<TMP_InputField>()[0].text = sheetData.student_input.review_student_inputs[index];
			form.Type = FormSetting.FormType.Review;
			form.Init(readOnly);
			yield return null;
		}
		yield return null;
		if(sheetData.teacher_input.review_teacher_input != null && sheetData.teacher_input.review_teacher_input != ""){
			var inst = Instantiate(formPrefab, reviewFormList);
			var textObj = inst.GetComponentsInChildren<TMP_Text>()[0];
			textObj.text = sheetData.sheet_base.teacher_input_review_heading;
			textObj.fontStyle = FontStyles.Bold;
			inst.GetComponentsInChildren<TMP_InputField>()[0].text = sheetData.teacher_input.review_teacher_input;
			inst.GetComponentInChildren<FormSetting>().InitTeacherForm();
		}
		yield return null;
		// A normalized position of 1 scrolls to the top.
		GameObject.Find("SheetContent").transform.Find("Scroll View").
						gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
		GameObject.Find("Canvas_Wait").GetComponent<Canvas>().enabled = false;
		// The sheet canvas takes this component's own enabled flag.
		GameObject.Find("SheetCanvas").GetComponent<Canvas>().enabled = enabled;
	}

	void OnDestroy()
	{
		manager=null;
		sheetsSO=null;
		sendSheetsSO=null;
		sheetData=null;
		content=null;
		outlookPrefab=null;
		reviewPrefab=null;
		contentPrefab=null;
		sendButton=null;
		formPrefab=null;
		contentFormPrefab=null;
		outlookFormList=null;
		contentFormList=null;
		reviewFormList=null;
		subTitle=null;
		questionHeaderText=null;
		questionText=null;
		outlookHeadingText=null;
		contentHeadingText=null;
		reviewHeadingText=null;
	}
}
