/*
 * Fills the question screen from the shared Manager on Start and on every later enable. It writes
 * the question as ruby text or LaTeX. Then, by manager.QuestionType, it sets up either the
 * question image and handwriting panel, or the marker or drag-and-drop skill panels. Once an
 * answer has been judged, it also shows the review and description buttons. Most child objects are
 * found by fixed path names, once in CustomStart for shared and writing objects and again on each
 * enable for image, skill and button objects. Other screens call SaveQuestionWritingUserLines and
 * the ScreenShot coroutine; ScreenShot stores the drawn area as a Base64 PNG in
 * manager.QuestionWritingUserImages.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Jaltalia;

/// <summary>
/// 問題画面のコンテンツ管理クラス
/// </summary>
public class QuestionContents : MonoBehaviour
{
	Manager manager;
	Controller c;
	MemoDisplayButton memoDisplayButton;
	GameObject questionTextObject;
	GameObject questionLaTexObject;
	LoadImageHandler questionImg = null;
	AspectRatioFitter questionImgAspect = null;
	RectTransform questionImgRect = null;
	/// <summary>
	/// Reset to false on every enable, so that Update calls SetQuestionImage exactly once per
	/// enable for the image-bearing types.
	/// </summary>
	bool isCalled = false;
	/// <summary>
	/// Unity calls OnEnable before Start, so this flag stays false for that first enable; this
	/// keeps OnEnableOrStart from running twice on the first activation.
	/// </summary>
	bool isStarted = false;
	string qtype = "";

	GameObject questionInfo;
	VerticalLayoutGroup verticalLayoutGroupContent;

	//問題メッセージ、解説ボタン
	GameObject descAndMessageButton;
	GameObject descriptionButton;
	GameObject messageButton;
	GameObject reviewButton;
	//問題メッセージ、解説スクロールバー
	GameObject scrollbar;
	/// <summary>
	/// Guards CustomStart so it runs once. A second run would add another onClick listener to the
	/// same buttons, and one click would then run its handler several times.
	/// </summary>
	bool isStartOver = false;
	//マーカー-ドラッグ&ドロップスキルパネル
	GameObject markerPanel;
	GameObject markerAnswerPanel;
	GameObject dragDropPanel;

	//Writing questionの要素
	TextDraw textDraw = null;
	GameObject questionWritingPanel;
	const int WaitingFrames = 3; // Coroutineの待ち時間
	/// <summary>
	/// Both dictionaries start with null values and are filled in CustomStart only under
	/// ContentCanvas; the keys are the mode names handed to the click handlers.
	/// </summary>
	Dictionary<string, Button> lineModeButtons = new Dictionary<string, Button>() { { "draw", null }, { "remove", null } };
	Dictionary<string, Shapes2D.Shape> lineModeButtonShapes = new Dictionary<string, Shapes2D.Shape>() { { "draw", null }, { "remove", null } };
	Button destroyButton;
	Shapes2D.Shape destroyButtonShape;
	int squareNum = 1; //squareTransform側で設定しているマス数と同じ値でなければならない

	void Awake()
	{
		// FindObjectOfType returns one instance from the scene, so a Manager and a Controller must
		// already exist when this object wakes.
		manager = FindObjectOfType<Manager>();
		c = FindObjectOfType<Controller>();
	}

	void CustomStart()
	{
		//変数初期化
		//共通
		questionInfo = transform.Find("QuestionInfo").gameObject;
		verticalLayoutGroupContent = questionInfo.transform.Find("Content").GetComponent<VerticalLayoutGroup>();
		scrollbar = questionInfo.transform.Find("Scrollbar").gameObject;
		questionTextObject = questionInfo.transform.Find("Content/QuestionRuby").gameObject;
		questionLaTexObject = questionInfo.transform.Find("Content/QuestionLaTex").gameObject;

		// The memo button, writing panel, line buttons and their listeners are set up only when
		// the parent is named ContentCanvas; elsewhere these fields stay null.
		if (transform.parent.gameObject.name == "ContentCanvas")
		{
			memoDisplayButton = FindObjectOfType<MemoDisplayButton>();
			questionWritingPanel = questionInfo.transform.Find("QuestionWritingPanel").gameObject;
			textDraw = questionWritingPanel.transform.Find("WhiteBoard/WritingSpace").gameObject.GetComponent<TextDraw>();

			lineModeButtons["draw"] = questionWritingPanel.transform.Find("LineModeButtonPanel/DrawLineMode").gameObject.GetComponent<Button>();
			lineModeButtons["remove"] = questionWritingPanel.transform.Find("LineModeButtonPanel/RemoveLineMode").gameObject.GetComponent<Button>();
			destroyButton = questionWritingPanel.transform.Find("DestroyButton").gameObject.GetComponent<Button>();

			lineModeButtonShapes["draw"] = lineModeButtons["draw"].GetComponent<Shapes2D.Shape>();
			lineModeButtonShapes["remove"] = lineModeButtons["remove"].GetComponent<Shapes2D.Shape>();
			destroyButtonShape = destroyButton.GetComponent<Shapes2D.Shape>();

			textDraw.SetSquareNum(squareNum);
			//各イベント
			destroyButton.onClick.AddListener(() =>
			{
				// Removes every drawn line before the button colours are reset.
				AllDestroyLine();
				c.ResetLineModeButtonColor(lineModeButtonShapes);
			});
			foreach (var lineModeButtonData in lineModeButtons)
			{
				// The key is copied into a local so each listener passes its own mode name, "draw"
				// or "remove".
				var key = lineModeButtonData.Key;
				lineModeButtonData.Value.onClick.AddListener(() =>
				{
					c.LineModeButtonClick(key, textDraw);
					c.ActiveModeButton(key, lineModeButtonShapes);
				});
			}
		}
	}

	void GetMultiSkillQuestionObject()
	{
		markerPanel = questionInfo.transform.Find("SkillContent/MarkerPanel").gameObject;
		markerAnswerPanel = questionInfo.transform.Find("SkillContent/MarkerAnswerPanel").gameObject;
		dragDropPanel = questionInfo.transform.Find("SkillContent/DragDropPanel").gameObject;
	}

	void GetDescAndMessageAndReviewObject()
	{
		descAndMessageButton = transform.Find("DescAndMessagePanel").gameObject;
		descriptionButton = descAndMessageButton.transform.Find("DescriptionButton").gameObject;
		messageButton = descAndMessageButton.transform.Find("MessageButton").gameObject;
		reviewButton = descAndMessageButton.transform.Find("ReviewButton").gameObject;
	}

	void OnDisable()
	{
		// Clears the drawn lines whenever a handwriting-capable question is hidden;
		// SetSaveQuestionWritingUserLines redraws them on the next enable from
		// manager.QuestionWritingUserPoints.
		if (qtype == "A" || qtype == "B" || qtype == "C" || qtype == "AB" || qtype == "AC" || qtype == "BC")
		{
			AllDestroyLine();
		}
	}

	void OnEnable()
	{
		if (isStarted)
		{
			OnEnableOrStart();
		}
	}

	//初期化（最初はManagerが作成するので遅らせる）
	void Start()
	{
		isStarted = true;
		OnEnableOrStart();
	}

	void OnEnableOrStart()
	{
		isCalled = false;
		// qtype is read first because every later branch, and Update and OnDisable, test it.
		qtype = manager.QuestionType;
		if (!isStartOver)
		{
			// CustomStart has to run before SetQuestionText, because it finds the text and LaTeX
			// objects that SetQuestionText writes to.
			CustomStart();
			isStartOver = true;
		}
		SetQuestionText();
		if (qtype == "A" || qtype == "B" || qtype == "C" || qtype == "AB" || qtype == "AC" || qtype == "BC")
		{
			GetImageObject();
			if (manager.HasQuestionWritingField)
			{
				//Writing
				ActiveWritingTool(true);
				c.SetDefaultLineMode(lineModeButtonShapes, textDraw);
				questionWritingPanel.SetActive(true);
				ChangeContentPos();
				// Saved lines are restored a few frames later, and scrolling is switched off one
				// frame later; the Normal branch switches scrolling on at once.
				StartCoroutine(SetSaveQuestionWritingUserLines());
				StartCoroutine(DelayScrollbarEnabled(false));
			}
			else
			{
				//Normal
				ScrollbarEnabled(true);
				questionWritingPanel.SetActive(false);
				ChangeContentPos();
			}
		}
		else if (qtype == "DC" || qtype == "GC")
		{
			// GetImageObject must come before ChangeContentPos, which resizes questionImgRect.
			GetImageObject();
			ScrollbarEnabled(false);
			GetMultiSkillQuestionObject();
			SetSkillContents();
			questionWritingPanel.SetActive(false);
			ChangeContentPos();
		}
		if (manager.JudgeStatus)
		{
			// None of these types appear in the lists above, so for them only the text and these
			// buttons are set up.
			if (qtype == "E" || qtype == "F" || qtype == "D" || qtype == "G" || qtype == "H")
			{
				GetDescAndMessageAndReviewObject();
				SetMessageAndDescAndReview();
			}
		}
	}

	void GetImageObject()
	{
		// The image handler is looked up and Init is called again on every enable, not just once.
		questionImg = questionInfo.transform.Find("Content/QuestionImagePanel/QuestionImage").gameObject.GetComponent<LoadImageHandler>();
		questionImg.Init();
		questionImgAspect = questionImg.gameObject.GetComponent<AspectRatioFitter>();
		questionImgRect = questionImg.GetComponent<RectTransform>();
	}
	//スキルも取得& 作る
	void SetSkillContents()
	{
		if (qtype == "DC")
		{
			MarkerQuestionController();
		}
		if (qtype == "GC")
		{
			DragDropQuestionController();
		}
	}

	void MarkerQuestionController()
	{
		SetActiveDragDropSkillPanel(false);
		SetActiveMarkerSkillPanel(true);
	}

	void DragDropQuestionController()
	{
		SetActiveMarkerSkillPanel(false);
		SetActiveDragDropSkillPanel(true);
	}

	void SetActiveDragDropSkillPanel(bool isActive)
	{
		dragDropPanel.SetActive(isActive);
	}

	void SetActiveMarkerSkillPanel(bool isActive)
	{
		markerPanel.SetActive(isActive);
		// When JudgeStatus is false, markerAnswerPanel is left in whatever state it already had,
		// shown or hidden.
		if (manager.JudgeStatus) // 正誤解説の有無を表す(アクティブにするのはここ)
		{
			markerAnswerPanel.SetActive(isActive);
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (qtype == "A" || qtype == "B" || qtype == "C" || qtype == "AB" || qtype == "AC" || qtype == "BC")
		{
			if (!isCalled)
			{
				SetQuestionImage();
			}
			isCalled = true;
		}

		// While writing is allowed and no answer has been judged, the eraser and line-mode buttons
		// are refreshed every frame.
		if (manager.HasQuestionWritingField)
		{
			if (!manager.JudgeStatus)
			{
				//消しゴムボタンのアクティブ状態の変更
				c.ChangeRemoveLineButtonStatus(lineModeButtons, lineModeButtonShapes, destroyButton, destroyButtonShape, textDraw);
			}
		}
	}

	//問題メッセージと解説ボタンの出現
	void SetMessageAndDescAndReview()
	{
		// Turns the current question number into a list index: question 3 reads element 2 of
		// ReviewFlagValues, ExplanationList and the other per-question lists.
		int ary = manager.CurrentQuestionIndex - 1;
		//ボタンを出現させるが、情報の有無は見れない
		descAndMessageButton.SetActive(true);
		// The review button is hidden when Setting.IsDrametia() is true, but its label and check
		// mark are still set below.
		if (Setting.IsDrametia())
		{
			reviewButton.SetActive(false);
		}
		else
		{
			reviewButton.SetActive(true);
		}
		reviewButton.transform.Find("Text").GetComponent<Text>().text = SentenceController.sentence.DescAndReviewText("review");
		//解説に内容が入っていたらボタンのinteractableをtrueにする

		//レビューステータスの確認

		bool review = manager.ReviewFlagValues[ary];
		reviewButton.transform.Find("Check").gameObject.SetActive(review);

		//解説ボタン
		bool description = (!string.IsNullOrEmpty(manager.ExplanationList[ary].text));
		descriptionButton.SetActive(true);
		descriptionButton.transform.Find("Text").GetComponent<Text>().text = SentenceController.sentence.DescAndReviewText("description");
		var descriptionButtonComp = descriptionButton.GetComponent<Button>();
		GameObject noActivePanel = descriptionButton.transform.Find("NoActivePanel").gameObject;
		if (description)// 説明文があるかどうか
		{
			descriptionButtonComp.interactable = true;
			noActivePanel.SetActive(false);
		}
		else
		{
			descriptionButtonComp.interactable = false;
			noActivePanel.SetActive(true);
		}

		// The panel size depends on both the judged status and whether a description exists.
		c.SkillQuestionPanelPanelSize(questionInfo, manager.JudgeStatus, description);

		//メッセージボタン
		messageButton.SetActive(false);
	}

	void ScrollbarEnabled(bool isActive)
	{
		// All four scrolling parts are switched together; questionInfo must carry ScrollWheel,
		// ScrollWheelMonitor and ScrollRect.
		questionInfo.GetComponent<ScrollWheel>().enabled = isActive;
		questionInfo.GetComponent<ScrollWheelMonitor>().enabled = isActive;
		questionInfo.GetComponent<ScrollRect>().enabled = isActive;
		scrollbar.GetComponent<Scrollbar>().interactable = isActive;
	}

	/// <summary>
	/// Sets the question text.
	/// </summary>
	void SetQuestionText()
	{
		// Both text objects are switched on first, and then one of them is hidden. For example,
		// is_latex false and text "" leaves both hidden.
		questionTextObject.SetActive(true);
		questionLaTexObject.SetActive(true);
		bool is_latex = manager.QuestionText.is_latex;
		string question = manager.QuestionText.text;

		if (is_latex)
		{
			TEXDraw comp = questionLaTexObject.GetComponent<TEXDraw>();
			comp.text = question;
			// The check reads the text back through the component after it has been assigned.
			if(comp.text == "")
			{
				questionLaTexObject.SetActive(false);
			}
			questionTextObject.SetActive(false);
		}
		else
		{
			RubyTextMeshProUGUI comp = questionTextObject.GetComponent<RubyTextMeshProUGUI>();
			comp.UnditedText = question;
			if (comp.UnditedText == "")
			{
				questionTextObject.SetActive(false);
			}
			questionLaTexObject.SetActive(false);
		}
	}

	/// <summary>
	/// Sets the question image.
	/// </summary>
	void SetQuestionImage()
	{
		int ary = manager.CurrentQuestionIndex - 1;
		//読み込んだ画像のキーを取得
		string defaultImageID = manager.DefaultImageIds[ary];

		// The image is shown only when all of these hold: the id is non-empty, it is a key in
		// AllImageUrls, its URL is non-empty, and the file exists at JaltaliaPath.ImagePath() plus
		// that URL.
		if (!string.IsNullOrEmpty(defaultImageID) && manager.AllImageUrls.ContainsKey(defaultImageID) && !string.IsNullOrEmpty(manager.AllImageUrls[defaultImageID]))
		{
			string imagePath = JaltaliaPath.ImagePath() + manager.AllImageUrls[defaultImageID];

			//パスに画像が存在しなかったら表示しない
			if (ImageReader.Exists(imagePath))
			{
				questionImg.Add(imagePath);
				questionImg.Active(true);
				questionImg.Loading();
			}
			else
			{
				questionImg.Active(false);
			}//存在しないケース
		}
		else
		{
			questionImg.Active(false);  //default id欠番ケース
		}
	}
	/// <summary>
	/// 問題手書き部分の各ボタンのアクティブ状態を変更
	/// </summary>
	/// <param name="isActive"></param>
	void ActiveWritingTool(bool isActive)
	{
		//各種ボタン
		lineModeButtons["draw"].gameObject.SetActive(isActive);
		lineModeButtons["remove"].gameObject.SetActive(isActive);
		destroyButton.gameObject.SetActive(isActive);
	}

	void AllDestroyLine()
	{
		textDraw.DestroyLineRendererObject();
	}

	/// <summary>
	/// 手書きの有無に応じて、Contentの位置を調整
	/// </summary>
	void ChangeContentPos()
	{
		if (manager.HasQuestionWritingField)
		{
			// With the writing panel there is 130 of right padding and an image width of 863.991;
			// without it, 28 and 1008.991. The height is kept as it is.
			verticalLayoutGroupContent.padding.right = 130;
			questionImgRect.sizeDelta = new Vector2(863.991f, questionImgRect.sizeDelta.y);
		}
		else
		{
			verticalLayoutGroupContent.padding.right = 28;
			questionImgRect.sizeDelta = new Vector2(1008.991f, questionImgRect.sizeDelta.y);
		}
	}

	//別画面から保存に使用する別メソッド
	public void SaveQuestionWritingUserLines()
	{
		// Writes the current lines into manager.QuestionWritingUserPoints, the same dictionary
		// that SetSaveQuestionWritingUserLines reads on the next enable.
		textDraw.SaveUserLines(manager.QuestionWritingUserPoints);
	}
	/// <summary>
	/// 手書きsquareオブジェクトの読み込み(user)
	/// </summary>
	IEnumerator SetSaveQuestionWritingUserLines()
	{
		// Waits WaitingFrames (3) frames before redrawing the saved lines, which are keyed by the
		// zero-based question index.
		for (int i = 0; i < WaitingFrames; i++)
		{
			yield return null;
		}
		int ary = manager.CurrentQuestionIndex - 1;
		if (manager.QuestionWritingUserPoints.ContainsKey(ary))
		{
			textDraw.SetUserLine(manager.QuestionWritingUserPoints[ary]);
		}
		// After judging, the tools are hidden and drawing is disabled, and both happen only after
		// the saved lines are back.
		if (manager.JudgeStatus)
		{
			ActiveWritingTool(false);
			DisableWritingFunction();
		}
	}

	/// <summary>
	/// テンプレートの内容に描いたものは、後から描けないようにする。
	/// </summary>
	void DisableWritingFunction()
	{
		foreach (Transform child in textDraw.transform)
		{
			// Every direct child of the writing space needs an Image component; disabling it is
			// what stops further drawing.
			child.GetComponent<Image>().enabled = false;
		}
	}

	IEnumerator DelayScrollbarEnabled(bool isActive)
	{
		yield return null;
		ScrollbarEnabled(isActive);
	}

	/// <summary>
	/// 入力記録部分のスクリーンショットを取る
	/// </summary>
	/// <param name="currentQuestionIndex"></param>
	public IEnumerator ScreenShot(int currentQuestionIndex,
		UnityEngine.Events.UnityAction screenshotFinished)
	{
		// Hides the writing tools and the memo button before capture, and waits for the end of the
		// frame so ReadPixels reads the rendered frame. Only the memo button is shown again
		// afterwards; the tools stay hidden.
		ActiveWritingTool(false);
		if (memoDisplayButton != null)
		{
			memoDisplayButton.ActiveMemoDisplayButton(false);
		}
		yield return new WaitForEndOfFrame();

		Vector3[] corners = new Vector3[4];
		RectTransform rect = gameObject.GetComponent<RectTransform>();
		// GetWorldCorners fills in bottom-left, top-left, top-right and bottom-right order. This
		// code uses index 0 as the origin, index 1 for the height and index 3 for the width, all
		// seen through Camera.main.
		rect.GetWorldCorners(corners);

		Vector3 pos1 = new Vector3(corners[0].x, corners[0].y, 0);
		Vector3 point1 = RectTransformUtility.WorldToScreenPoint(Camera.main, pos1);

		Vector3 pos2 = new Vector3(corners[1].x, corners[1].y, 0);
		Vector3 point2 = RectTransformUtility.WorldToScreenPoint(Camera.main, pos2);

		Vector3 pos3 = new Vector3(corners[3].x, corners[3].y, 0);
		Vector3 point3 = RectTransformUtility.WorldToScreenPoint(Camera.main, pos3);

		// Each coordinate is truncated to int before subtracting. For example, bottom-left
		// (100,50), bottom-right (900,50) and top-left (100,650) give an 800 by 600 read starting
		// at (100,50).
		int width = (int)point3.x - (int)point1.x;
		int height = (int)point2.y - (int)point1.y;

		var texture = new Texture2D(width, height);
		Rect area = new Rect(point1.x, point1.y, width, height);

		texture.ReadPixels(area, 0, 0);
		texture.Apply();

		if (memoDisplayButton != null)
		{
			memoDisplayButton.ActiveMemoDisplayButton(true);
		}

		// The texture is encoded and stored before the callback fires, so screenshotFinished can
		// rely on QuestionWritingUserImages being updated.
		ScreenShotSccess(currentQuestionIndex, texture, width, height);

		screenshotFinished?.Invoke();
	}

	void ScreenShotSccess(int currentQuestionIndex, Texture2D screenShotTex, int width, int height)
	{
		var texture = screenShotTex;
		// The PNG bytes are taken before the texture is destroyed, so the Base64 string does not
		// depend on the texture.
		var pngData = texture.EncodeToPNG();
		Destroy(screenShotTex);
		screenShotTex = null;
		string encodedImage = System.Convert.ToBase64String(pngData);

		SetQuestionWritingImage(currentQuestionIndex, encodedImage, width, height);
	}

	//変数で取得しておくとボタンが押される等違うキャンバスに変わってしまった時にnullになる
	bool CheckLinesExist()
	{
		bool hasLines = false;
		// Only the child count of "square0" is checked; any child object there counts as a drawn
		// line.
		if (textDraw.transform.Find("square0").childCount > 0)
		{
			hasLines = true;
		}

		return hasLines;
	}

	/// <summary>
	/// syncの設定
	/// </summary>
	/// <param name="currentQuestionIndex"></param>
	/// <param name="encodedImage"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	void SetQuestionWritingImage(int currentQuestionIndex, string encodedImage, int width, int height)
	{
		var questionWritingImage = new WritingImage();

		// If no lines exist, an empty binary with zero width and height is stored, and the
		// captured image is discarded.
		if (CheckLinesExist())
		{
			questionWritingImage.binary = encodedImage;
			questionWritingImage.width = width;
			questionWritingImage.height = height;
		}
		else
		{
			//線が存在しないケースの初期化
			questionWritingImage.binary = "";
			questionWritingImage.width = 0;
			questionWritingImage.height = 0;
		}

		// Adds a new entry or replaces the existing one, keyed by the currentQuestionIndex passed
		// in.
		if (manager.QuestionWritingUserImages.ContainsKey(currentQuestionIndex))
		{
			manager.QuestionWritingUserImages[currentQuestionIndex] = questionWritingImage;
		}
		else
		{
			manager.QuestionWritingUserImages.Add(currentQuestionIndex, questionWritingImage);
		}
	}

	/// <summary>
	/// Destroy時にこのクラスの参照をnullにすることで参照カウンタを減らす
	/// </summary>
	void OnDestroy()
	{
		manager = null;
		c = null;
		memoDisplayButton = null;
		questionTextObject = null;
		questionLaTexObject = null;
		questionImg = null;
		questionImgAspect = null;
		questionImgRect = null;
		questionInfo = null;
		verticalLayoutGroupContent = null;
		descAndMessageButton = null;
		descriptionButton = null;
		messageButton = null;
		reviewButton = null;
		scrollbar = null;
		markerPanel = null;
		markerAnswerPanel = null;
		dragDropPanel = null;
		textDraw = null;
		questionWritingPanel = null;
		lineModeButtons = null;
		lineModeButtonShapes = null;
		destroyButton = null;
		destroyButtonShape = null;
	}
}
