/*
 * Writes the term title and the question title from the shared Manager into this panel's children,
 * on Start and on every later enable. The question title object is hidden when
 * manager.QuestionTitle is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Jaltalia;

/// <summary>
/// 問題画面に表示される問題タイトルのコンテンツ管理クラス
/// </summary>
public class QuestionTitle : MonoBehaviour {

	Manager manager ;
	Controller c;
	GameObject questionTitlePanel;
	string qtype = "";
	/// <summary>
	/// Set only after the first OnEnableOrStart in Start. The OnEnable that runs before Start
	/// therefore does nothing, while later enables refresh both titles.
	/// </summary>
	bool isStarted = false;

	void Awake ()
	{
		manager = FindObjectOfType<Manager> ();
		c = FindObjectOfType<Controller> ();
		questionTitlePanel = this.gameObject;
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
		OnEnableOrStart();
		isStarted = true;
	}

	void OnEnableOrStart()
	{
		qtype = manager.QuestionType;
		SetQuestionTitle();
		SetQuestionTitleText();
	}

	void SetQuestionTitle()
	{
		GameObject questionTitle = null;
		questionTitle = questionTitlePanel.transform.Find ("QuestionTermTitle").gameObject;
		// A null TermTitle shows as empty text; the term title is hidden when Setting.IsDrametia()
		// returns true.
		questionTitle.GetComponent<TMP_Text>().text = manager.TermTitle ?? "";
        if (Setting.IsDrametia())
        {
            questionTitle.SetActive(false);
        }
        else
        {
            questionTitle.SetActive(true);
        }
	}

	void SetQuestionTitleText()
	{
		GameObject questionTitleText = null;
		questionTitleText = questionTitlePanel.transform.Find ("Scroll View/Viewport/Content/QuestionTitleRuby").gameObject;

		questionTitleText.SetActive (true);
		// The ruby text is assigned only when the title is non-empty; otherwise the object
		// switched on just above is hidden again.
		if (manager.QuestionTitle.Length > 0) {
			questionTitleText.GetComponent<RubyTextMeshProUGUI> ().UnditedText = manager.QuestionTitle;
		} else {
			questionTitleText.SetActive (false);
		}
	}

	/// <summary>
	/// 参照カウンタ減少用
	/// </summary>
	void OnDestroy()
	{
		manager = null;
		c = null;
		questionTitlePanel = null;
		qtype = null;
	}
}
