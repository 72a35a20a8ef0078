/*
 * Acts as the shared helper for the study screen. On Awake it finds Manager, QuizSetting,
 * SaveSetting, the common dialog and the wait overlay, then runs question and save loading in a
 * fixed sequence. Start shows the panels and starts a coroutine that hides the overlay once
 * Manager reports every question image loaded, or after two seconds. Update counts answer seconds
 * into a PlayerPrefs value until Manager.JudgeStatus turns true, then saves the formatted time
 * once. The other public methods serve other scripts: they build answer text, count answer fields
 * by type, map editor geometry to app coordinates, lay out panels and style the pen buttons.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine.SceneManagement;
using Jaltalia;

public class Controller : MonoBehaviour
{
    //各カテゴリの選択肢リストを格納する連想配列
    public Dictionary<string, List<LoadImage>> CATHE_IMAGES;
    /// <summary>
    /// Created empty in Awake next to CATHE_IMAGES and set to null in OnDestroy; no other method in
    /// this class reads or writes it.
    /// </summary>
    public Dictionary<string, List<byte[]>> CATHE_BYTES;
    /// <summary>
    /// Found once in Awake. Nearly every method reads question data and flags from it, so calls
    /// made before Awake or after OnDestroy (which nulls it) throw.
    /// </summary>
    private Manager manager;
    private QuizSetting quizSetting;
    private SaveSetting saveSetting;

    //通信待ち画面
    private GameObject canvasWaitCircle;

    //common duialog
    private CommonDialog ca;

    //参照path
    private string studyPrefabPath = "Prefabs/Study/";
    //経過時間秒数計測用
    private const float TIME_INTERVAL = 1f;
    /// <summary>
    /// Elapsed answering seconds. Start seeds it from the MIDDLE_ANSWER_SECOND preference,
    /// TimeMesure adds one per tick, and it is formatted as hh:mm:ss when the final time is saved.
    /// </summary>
    private int answerTime;
    /// <summary>
    /// Guards Update so the final answer time is written only on the first frame where JudgeStatus
    /// is seen true.
    /// </summary>
    private bool isOnceCalled;
    /// <summary>
    /// Set in Start when Manager already names an answer data file. While it is true, Update
    /// neither counts nor saves any time.
    /// </summary>
    private bool isPrevAnswerDisplay;
    /// <summary>
    /// Seconds taken from Time.deltaTime since the last tick. It is reset to zero after each tick,
    /// so a tick fires roughly once per TIME_INTERVAL.
    /// </summary>
    private float currentTime;

    //文字数オーバーポップアップ表示フラグ
    private bool isCharacterPopupDisplay = true;

    //ペン機能の色
    private Dictionary<string, Color32> writingToolColors = new Dictionary<string, Color32>
    {
        { "#FFFFFF", new Color(1, 1, 1, 1) },
        { "#4F8B54", new Color(79f / 255f, 139f / 255f, 84f / 255f, 1) },
        { "#E8E8E8", new Color(232f / 255f, 232f / 255f, 232f / 255f, 1) },
        { "#B6B8B8", new Color(182f / 255f, 184f / 255f, 184f / 255f, 1) },
    };

    //ロード画面の最大待機秒数
    private const float LOADING_LOOP_TIMEOUT_SECOND = 2f;

    //Gameオブジェクトを画面に配置する
    public GameObject CreateGameObject(
        Transform parentTransform,
        string prefabName,
        bool isCanvas = false)
    {
        //プレハブ名からパスを取得
        string prefabPath = studyPrefabPath + prefabName;
        //プレハブ生成
        GameObject createPrefabObj = null;
        // Prefabs are read from Resources under Prefabs/Study/, so prefabName is a path relative
        // to that folder. With no matching asset the cast gives null and Instantiate fails.
        createPrefabObj = Instantiate((GameObject)Resources.Load(prefabPath));
        //親要素の設定
        if (parentTransform != null)
        {
            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // new parent, rather than preserving its world placement.
            createPrefabObj.transform.SetParent(parentTransform, false);
        }
        //CanvasのカメラをMainCameraにする
        if (isCanvas)
        {
            SetMainCameraToCanvas(createPrefabObj);
        }

        return createPrefabObj;
    }

    //Canvasのカメラの設定をメインにする
    private void SetMainCameraToCanvas(GameObject canvasObj)
    {
        Canvas canvas = canvasObj.GetComponent<Canvas>();
        // The camera is found by the GameObject name "Main Camera". If the object has no Canvas,
        // or no such camera object exists, the canvas is left unchanged.
        GameObject mainCamera = GameObject.Find("Main Camera");
        if (canvas != null && mainCamera != null)
            canvas.worldCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
    }

    //UIを削除する
    public void DestroyGameObject(GameObject destroyGameObject)
    {
        // Unity defers Destroy to the end of the current frame, so the object still exists for the
        // rest of this frame.
        Destroy(destroyGameObject);
        destroyGameObject = null;
    }

    /// <summary>
    /// Unity runs Awake before Start on the same object, so all the loading below is done before
    /// Start calls InitializeDisplay. The order is: store the current scene name under
    /// PrevSceneName, load questions, initialise saves, load common question data and earlier
    /// answer results, set up panel counts, and finally AutoLoad.
    /// </summary>
    private void Awake() {
        //Managerスクリプト取得
        manager = FindObjectOfType<Manager>();

        //各カテゴリの選択肢リストを格納する連想配列を初期化
        CATHE_IMAGES = new Dictionary<string, List<LoadImage>>();
        CATHE_BYTES = new Dictionary<string, List<byte[]>>();

        // Both lookups go by GameObject name. A missing Canvas_CommonDialog makes GetComponent
        // throw here; a missing CanvasWaitCircle only shows up later, when StartLoadAnimation
        // activates it.
        ca = GameObject.Find("Canvas_CommonDialog").GetComponent<CommonDialog>();

        //通信待ち画面を格納
        canvasWaitCircle = GameObject.Find("CanvasWaitCircle");

        //QuizSettingスクリプト、SaveSettingスクリプト取得
        PlayerPrefs.SetString("PrevSceneName",SceneManager.GetActiveScene().name);
        // PlayerPrefs.Save writes the stored scene name to disk at once instead of waiting for the
        // application to quit.
        PlayerPrefs.Save();
        quizSetting = FindObjectOfType<QuizSetting>();
        saveSetting = FindObjectOfType<SaveSetting> ();

        //問題読み込みと、結果の読み込み
        quizSetting.QuestionInit();
        saveSetting.SaveInit();
        saveSetting.CommonQuestionLoad();
        saveSetting.LoadAnswerResult();

        //パネルの配置数を初期化
        quizSetting.QuestionPanelInitialize();

        //保存問題データが存在! → 最初に開いた問題を保存する
        saveSetting.AutoLoad();
    }

    /// <summary>
    /// Shows the question panels, turns the wait overlay on and starts WaitCircle by its method
    /// name; WaitCircle hides the overlay again. Timing resumes from the stored middle-answer
    /// seconds only when Manager holds no answer data file name.
    /// </summary>
    private void Start() {
        //問題パネルを表示
        quizSetting.InitializeDisplay();

        //ロード画面開始
        StartLoadAnimation();
        //経過表示完了確認
        StartCoroutine("WaitCircle");

        //前回回答中データがある場合は時間計測開始しない
        if (!string.IsNullOrEmpty(manager.AnswerDataFileName)) isPrevAnswerDisplay = true;

        //合格発表ボタンが表示されている場合は、時間計測開始しない
        if (!isPrevAnswerDisplay)
            answerTime = LoadMiddleAnswerTime();
    }

    /// <summary>
    /// Polls every 0.5 seconds for at most LOADING_LOOP_TIMEOUT_SECOND (2 s, so four polls). It
    /// ends early once Manager has no pending request and SumImageLoadComplete has reached
    /// SumQuestionImageCount. Either way it raises LoadAnimationFinishFlag and calls
    /// FinishLoadAnimetion once. Example: if the images finish at 1.2 s, the poll at 1.5 s ends the
    /// loop; if they never finish, the overlay closes after the poll at 2.0 s.
    /// </summary>
    private IEnumerator WaitCircle()
    {

        float waitSec = 0;
        //通信成功判定が来るまで、全文ロードが完了するまで待つ
        while (LOADING_LOOP_TIMEOUT_SECOND > waitSec)
        {
            yield return new WaitForSeconds(0.5f);
            waitSec += 0.5f;
            //ストーリー画像+フレーム画像の全部が揃って初めて完了する
            if (!manager.RequestStartFlag && manager.SumImageLoadComplete >= manager.SumQuestionImageCount)
            {
                manager.LoadAnimationFinishFlag = true;
                waitSec = 0;
                FinishLoadAnimetion();
                yield break;
            }
        }
        waitSec = 0;
        manager.LoadAnimationFinishFlag = true;
        FinishLoadAnimetion();
    }

    //アプリ画面サイズを問題エディタサイズに変換する
    public float WidthRatioAppCanvasToEditCanvas(float appWidth, float editWidth)
    {
        // Ratio of app size to editor size, e.g. 1300 / 1000 = 1.3. The division is in float, so
        // an editWidth of 0 gives infinity rather than an exception.
        return (appWidth / editWidth);
    }

    public float HeightRatioAppCanvasToEditCanvas(float appHeight, float editHeight)
    {
        return (appHeight / editHeight);
    }

    ////////////////経過時間秒数計測用////////////////
    public void StartLoadAnimation(bool isCharacterOverPopupDisplay = true)
    {
        // Stores the flag that the essay length check later reads through isCharacterPopupDisplay,
        // then shows the overlay. Calling with false suppresses the over-limit warning at the next
        // finish.
        isCharacterPopupDisplay = isCharacterOverPopupDisplay;
        canvasWaitCircle.SetActive (true);
    }

    /// <summary>
    /// Hides the overlay. If any essay answer of the current question is longer than its limit, it
    /// shows the shared dialog with the over-limit text and a single OK button.
    /// </summary>
    public void FinishLoadAnimetion()
    {
        canvasWaitCircle.SetActive(false);
        // Manager.CurrentQuestionIndex is reduced by one before it is used as the AnswerTypeList
        // key.
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        string qType = manager.QuestionType;
        if (JudgeEssayCharacterLimitOver(currentQuestionIndex, qType, isCharacterPopupDisplay))
        {
            ca.initialize(SentenceController.sentence.OverWarningText,
                "OK", null, null, null);
        }
    }

    /// <summary>
    /// Returns false at once for the listed non-essay types. Otherwise it walks the current
    /// question's AnswerTypeList entries. For each type C small question with a known answer count,
    /// it compares every answer's length with EachEssayMaxCharacter for the same slot, skipping
    /// math_formula recognition. overCount is shared across all small questions. The result is true
    /// only when some answer is too long and the field isCharacterPopupDisplay is set. Example:
    /// limits {200, 400} and answers of 150 and 410 characters give overCount 1 and true.
    /// </summary>
    public bool JudgeEssayCharacterLimitOver(int currentQuestionIndex, string qType, bool isCharacterOverPopupDisplay = true)
    {
        bool isCharacterLimitOver = false;
        //小論文問題以外
        if (qType == "A" || qType == "B" || qType == "D" || 
            qType == "E" || qType == "F" || qType == "G" || qType == "H" || qType == "AB")
        {
            return isCharacterLimitOver;
        }

        //小論文問題
        if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
        {
            int overCount = 0;
            foreach (KeyValuePair<int, string> pair in manager.AnswerTypeList[currentQuestionIndex])
            {
                int smallQIdx = pair.Key;
                if (pair.Value == "C")
                {
                    if (manager.EssayAnswerLength.ContainsKey(smallQIdx))
                    {
                        for (int i = 0; i < manager.EssayAnswerLength[smallQIdx]; i++)
                        {
                            // ContainsKey comes first, so the && chain stops before indexing the
                            // answer and limit tables for small questions with no recognition
                            // type.
                            if (manager.CharacterRecognitionType.ContainsKey(smallQIdx)
                                && manager.CharacterRecognitionType[smallQIdx] != "math_formula"
                                && manager.EssayUserAnswers[smallQIdx][i].Length > manager.EachEssayMaxCharacter[smallQIdx][i])
                            {
                                overCount++;
                            }
                        }
                        if (overCount > 0 && isCharacterPopupDisplay)
                        {
                            isCharacterLimitOver = true;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }
        return isCharacterLimitOver;
    }

    /// <summary>
    /// Returns the seconds saved by SaveMiddleAnswerTime, or 0 when the key has never been written,
    /// so a fresh attempt starts at zero.
    /// </summary>
    public int LoadMiddleAnswerTime()
    {
        int middleAnswerSecond = 0;
        if (PlayerPrefs.HasKey("MIDDLE_ANSWER_SECOND"))
            middleAnswerSecond = PlayerPrefs.GetInt("MIDDLE_ANSWER_SECOND");
        return middleAnswerSecond;
    }
    
    /// <summary>
    /// While timing is enabled, each frame's delta is added. Once more than TIME_INTERVAL (1 s) has
    /// built up and judging has not begun, one second is counted and the accumulator restarts at
    /// zero, dropping any excess. When JudgeStatus turns true, AnswerTimeSaveProcess runs on that
    /// frame only.
    /// </summary>
    private void Update()
    {
        //合格発表ボタンが表示されている場合は、時間計測開始しない
        if (!isPrevAnswerDisplay)
        {
            //時間計測
            currentTime += Time.deltaTime;
            //timer停止フラグオフかつtime_interval秒ごとに実行
            if(!manager.JudgeStatus && currentTime > TIME_INTERVAL)
            {
                TimeMesure();
                currentTime = 0;
            }
            //回答計測完了時に、制限時間データを保存する
            if (manager.JudgeStatus && ! isOnceCalled)
            {
                AnswerTimeSaveProcess();
                isOnceCalled = true;
            }
        }
    }
    
    /// <summary>
    /// The current count is written before it is incremented, so the stored MIDDLE_ANSWER_SECOND
    /// trails answerTime by one. Example: starting from 0, the fifth tick stores 4 and answerTime
    /// becomes 5.
    /// </summary>
    private void TimeMesure(){
        if (!manager.JudgeStatus)
        {
            SaveMiddleAnswerTime();
            answerTime ++; 
        }
    }

    /// <summary>
    /// Only sets the value in PlayerPrefs; it reaches disk when PlayerPrefs.Save is next called or
    /// the application quits.
    /// </summary>
    private void SaveMiddleAnswerTime()
    {
        PlayerPrefs.SetInt("MIDDLE_ANSWER_SECOND", answerTime);
    }

    //回答時間を保存する
    public void AnswerTimeSaveProcess()
    {
        //数値を時間に変換
        string conbertedAnswerTime = SecondConvertToAnswerTimeStr(answerTime);
        // Formats answerTime as hh:mm:ss and passes it to SaveSetting, then JsonSave writes the
        // save data including that time.
        SaveSetting saveSetting = FindObjectOfType<SaveSetting> ();
        saveSetting.AnswerTimeSave(conbertedAnswerTime);
        saveSetting.JsonSave();
    }

    /// <summary>
    /// Splits the field answerTime into hours, minutes and seconds using integer division and
    /// remainder; minutes are split into hours only once they reach 60. Example: 3725 seconds gives
    /// 62 minutes 5 seconds, then 1 hour 2 minutes, formatted as 01:02:05.
    /// </summary>
    public string SecondConvertToAnswerTimeStr(int answerTime)
    {
        int hour = 0;
        int minute=0;
        int second=0;
        //最終的に計測された経過時間を秒で取得
        second = this.answerTime;
        //秒が60を超えた場合は、一分と換算し計算する
        if (second >= 60)
        {
            minute = second/60;
            second = second % 60;
            //時が60を超えた場合は、一時間と換算し計算する
            if (minute >= 60)
            {
                hour = minute/60;
                minute = minute % 60;
            }
        }
        //時:分:秒　という形に変換する
        StringBuilder conbertedAnswerTime = AnswerTimeSB(hour, minute, second);
        return conbertedAnswerTime.ToString();
    }

    //0:0:5をaa:bb:cc形式に変換する
    public StringBuilder AnswerTimeSB(int hour, int minute, int second)
    {
        // Each part is padded to at least two digits, so (1, 2, 5) becomes 01:02:05. Hours of 100
        // or more keep all their digits, e.g. 123:00:00.
        string hourSB = hour.ToString("00");
        string minuteSB = minute.ToString("00");
        string secondSB = second.ToString("00");
        StringBuilder conbertedAnswerTime = new StringBuilder();
        conbertedAnswerTime.Append(hourSB).Append(":")
            .Append(minuteSB).Append(":")
            .Append(secondSB);

        return conbertedAnswerTime;
    }   
    /////////////////////////////////////////
    
    public void PopUpButtonDisplay(GameObject popupButton, string popupTitle, string popupMessage)
    {
        //問題文と、問題樹脂を使用可能かどうかを、登録される文字列の有無で判断する
        if (!String.IsNullOrEmpty(popupTitle) && !String.IsNullOrEmpty(popupMessage))
        {
            // The button is shown only when both title and message are non-empty; a null or empty
            // value in either one hides it.
            popupButton.SetActive(true);
        }
        else 
        {
            popupButton.SetActive(false);
        }
    }

    //渡されたオブジェクトの子要素を順番に良い感じにソートする
    //テンプレートでは、object0,object1と名付けられたオブジェクトが
    //inspector上では異なる順序で管理されているが、それを整えている
    public void SortChildObject(GameObject targetObj)
    {
        // Children are copied to a list first because SetSiblingIndex reorders the transform
        // during the loop, which would shift the indexes GetChild reads. Each child's trailing
        // number gives its position counted from one, so a child named item3 moves to sibling
        // index 2. A name without trailing digits makes int.Parse throw.
        List<Transform> list = new List<Transform>();
        int childCount = targetObj.transform.childCount;

        //対象オブジェクトの子の数だけ、子をリストに追加する
        for (int i = 0; i < childCount; i++) list.Add(targetObj.transform.GetChild(i));
        //子オブジェクト毎にソートする
        foreach (var child in list)
        {
            //子オブジェクトの名前から、一番ごねに來る数値を用いて、何番目の子オブジェクトかを特定する
            int sibilingIndex = int.Parse(Regex.Match(child.name, @"[0-9]+$").Value) - 1; 
            child.SetSiblingIndex(sibilingIndex);
        }
    }

    ////フッターのButtonUIの有無により、FooterImageの配置を調整する
    public void FooterImagePositionMove(GameObject moveObj, 
        float popupActivePos_x, float popupActivePos_y,
        float popupNoActivePos_x, float popupNoActivePos_y)
    {
        // Chooses one of two anchored positions depending on whether the current question's
        // contact column message has content. The question index is reduced by one before indexing
        // ContactColumnPopupMessage.
        int smallQIdx = (manager.CurrentQuestionIndex - 1);
        RectTransform footerImageRect = moveObj.GetComponent <RectTransform>();
        if (!String.IsNullOrEmpty(manager.ContactColumnPopupMessage[smallQIdx].content))
        {
            footerImageRect.anchoredPosition = new Vector2(popupActivePos_x, popupActivePos_y);
        }
        else
        {
            footerImageRect.anchoredPosition = new Vector2(popupNoActivePos_x, popupNoActivePos_y);
        }
    }

    /// <summary>
    /// Sets the panel's anchored position from which footer elements exist: both, exactly one, or
    /// neither. With neither, penCount 1 to 4 selects a fixed position with y = -49; any other
    /// count leaves the position unchanged.
    /// </summary>
    public void SkillGradePanelPositionMove(GameObject moveObj, 
        Vector2 eitherExistPosition, Vector2 bothExistPosition,
        bool isFooterButtonExist = false, bool isContactPopupExist = false,
        int penCount = 1)
    {
        int smallQIdx = manager.CurrentQuestionIndex;
        RectTransform canvasContactRect = moveObj.GetComponent <RectTransform>();

        // 両方存在している時
        if (isFooterButtonExist & isContactPopupExist)
        {
            canvasContactRect.anchoredPosition = bothExistPosition;
        }
        // どちらか存在してる時
        else if (isFooterButtonExist && !isContactPopupExist
            || !isFooterButtonExist  & isContactPopupExist)
        {
            canvasContactRect.anchoredPosition = eitherExistPosition;
        }
        else
        {
            switch (penCount)
            {
                case 1:
                    canvasContactRect.anchoredPosition = new Vector2(978, -49);
                    break;
                case 2:
                    canvasContactRect.anchoredPosition = new Vector2(924, -49);
                    break;
                case 3:
                    canvasContactRect.anchoredPosition = new Vector2(937, -49);
                    break;
                case 4:
                    canvasContactRect.anchoredPosition = new Vector2(843, -49);
                    break;
                default:
                    break;
            }
        }    
    }


    /// <summary>
    /// Uses the same three cases as SkillGradePanelPositionMove but sets sizeDelta. Every width
    /// choice is paired with height 98: for example, 901 when both footer elements exist and 1226
    /// for one pen when neither does. A penCount outside 1 to 4 with neither element keeps the
    /// current size.
    /// </summary>
    public void SkillGradePanelSize(GameObject moveObj,
        bool isFooterButtonExist = false, bool isContactPopupExist = false,
        int penCount = 1)
    {
        int smallQIdx = manager.CurrentQuestionIndex;
        RectTransform canvasContactRect = moveObj.GetComponent <RectTransform>();

        // 両方存在している時
        if (isFooterButtonExist & isContactPopupExist)
        {
            canvasContactRect.sizeDelta = new Vector2(901, 98);
        }
        // どちらか存在してる時
        else if (isFooterButtonExist && !isContactPopupExist
            || !isFooterButtonExist  & isContactPopupExist)
        {
            canvasContactRect.sizeDelta = new Vector2(1200, 98);
        }
        else
        {
            switch (penCount)
            {
                case 1:
                    canvasContactRect.sizeDelta = new Vector2(1226, 98);
                    break;
                case 2:
                    canvasContactRect.sizeDelta = new Vector2(1523, 98);
                    break;
                case 3:
                    canvasContactRect.sizeDelta = new Vector2(1375, 98);
                    break;
                case 4:
                    canvasContactRect.sizeDelta = new Vector2(1638, 98);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// The shorter panel is used only when both the model answer and the description are shown. In
    /// both layouts x is half the width (548 / 2 = 274) and y is minus half the height (542 / 2 =
    /// 271; 661 / 2 rounds to 331).
    /// </summary>
    public void SkillQuestionPanelPanelSize(GameObject moveObj,
        bool isModelAnswerDisplay = false, bool isDescriptionExist = false)
    {
        int smallQIdx = manager.CurrentQuestionIndex;
        RectTransform questionPanelImageRect = moveObj.GetComponent <RectTransform>();
        // 模範解答 も解説 も存在している時
        if (isModelAnswerDisplay & isDescriptionExist)
        {
            questionPanelImageRect.anchoredPosition = new Vector2(274, -271);
            questionPanelImageRect.sizeDelta = new Vector2(548, 542);
        }
        // それ以外
        else
        {
            questionPanelImageRect.anchoredPosition = new Vector2(274, -331);
            questionPanelImageRect.sizeDelta = new Vector2(548, 661);
        }
    }

    //  --------------------------モデル解答を文章に加工する--------------------------
    
    //入力欄問題の場合
    public StringBuilder WordModelAnswerMessageContentSB(int smallQIdx, 
        StringBuilder questionModelTextSB)
    {                
        // Appends one piece of text per input field of the small question. Fields flagged in
        // NoPerticularFlag belong to a group listed as one-based positions. The field matching the
        // group's first entry writes the caption range and example; the other members write only
        // their model answer. Example: group {2, 3, 4} makes field 1 produce
        // caption[1]~caption[3]（例）answer, and fields 2 and 3 produce just their answers.
        for(var i=0; i < manager.WordInputFieldLength[smallQIdx]; i++)
        {
            if (manager.NoPerticularFlag[smallQIdx][i])
            {
                if (i == manager.NoPerticularGroup[smallQIdx][i].First() - 1)
                {
                    int lastIdx = manager.NoPerticularGroup[smallQIdx][i].Last() - 1;
                    questionModelTextSB.Append(MessageNoPerticularFirstText(smallQIdx, i, lastIdx));                  
                }
                else
                {
                    questionModelTextSB.Append(MessageNoPerticularOtherText(smallQIdx, i));                  
                }
            }
            else
            {
                questionModelTextSB.Append(MessageWordModelAnswerText(smallQIdx, i));                 
            }
        }             
        return questionModelTextSB;
    }
    
    //問題文を含むアスペクト比を保つ
    public Vector2 HoldAspectScaleWidthAndHeight(
        float defaultImageWidth, float defaultImageHeight, 
        float displayAreaWidth, float displayAreaHeight)
    {
        // Returns two candidate sizes, not one. x is the width that keeps the image's aspect at
        // the area's full height; y is the height that keeps it at the area's full width. Example:
        // a 1300x650 image (aspect 2) in an 800x600 area gives (1200, 400).
        float defaultImageAspect = DefaultImageAspect(defaultImageWidth, defaultImageHeight);
        float scaleWidth = displayAreaHeight * defaultImageAspect;
        float scaleHeight = displayAreaWidth / defaultImageAspect;
        return new Vector2(scaleWidth, scaleHeight);
    }

    /// <summary>
    /// Width divided by height. The division is in float, so a height of 0 gives infinity or NaN
    /// instead of an exception.
    /// </summary>
    public float DefaultImageAspect(float defaultImageWidth, float defaultImageHeight)
    {
        return (float)defaultImageWidth / (float)defaultImageHeight;
    }

    //アスペクト比を保ちロードが完了した画像を表示領域に合わせる
    public void HoldAspectGameObjectScaleProcess(
        GameObject imageObject, float defaultImageWidth, float defaultImageHeight,
        float displayWidth, float displayHeight)
    {
        // アスペクト比維持オブジェクト横幅、オブジェクト縦幅
        Vector2 scaleDelta = HoldAspectScaleWidthAndHeight(
            defaultImageWidth, defaultImageHeight, displayWidth, displayHeight);
        // Continuing the 1300x650 in 800x600 example: 1200 exceeds 800 while 400 fits within 600,
        // so IsFixedWidth is true. The RectTransform becomes 800x400, filling the width and
        // keeping the aspect.
        bool isFixedWidth = IsFixedWidth(scaleDelta, displayWidth, displayHeight);
        // アスペクト比維持の矩形のサイズを補正限定で計算し、アスペクト比維持オブジェクトに当てはめる
        Vector2 scaleCompPercentage = HoldAspectScaleCompPercentage(scaleDelta, displayWidth, displayHeight, isFixedWidth);
        imageObject.GetComponent<RectTransform>().sizeDelta = scaleCompPercentage;
    }


    // アスペクト比維持オブジェクトの横幅・縦幅を、
    // 外側：指定された表示領域幅・高さ　　参照
    // 内側側に用いることで導かれる横幅・縦幅で上書き
    public Vector2 HoldAspectScaleCompPercentage(Vector2 scaleDelta,
        float displayAreaWidth, float displayAreaHeight, bool isFixedWidth)
    {
        // Replaces one candidate with the area's own dimension: the width when isFixedWidth is
        // true, otherwise the height. The other value stays as computed by
        // HoldAspectScaleWidthAndHeight. Example: a 500x1000 image in 800x600 gives candidates
        // (300, 1600), isFixedWidth false, and a result of 300x600.
        float scaleWidth = scaleDelta.x;
        float scaleHeight = scaleDelta.y;
        if (isFixedWidth)
        {
            scaleWidth = displayAreaWidth;
        }
        else
        {
            scaleHeight = displayAreaHeight;
        }
        return new Vector2(scaleWidth, scaleHeight);
    }

    // アスペクト比を維持でき補正しない場合をfalse、　補正がある場合をtrueとする
    // 補正有無
    public bool IsFixedWidth(Vector2 scaleDelta, float displayAreaWidth, float displayAreaHeight)
    {
        // アスペクト比が表示エリア窓アスペクト比以上
        bool isFixedWidth = false;

        // アスペクト比迷惑オブジェクトと表示エリア矩形窓が無矛盾な時
        // (オブジェクトの方が小さい、もしくは、同じ大きさだった場合)
        if (scaleDelta.x <= displayAreaWidth && displayAreaHeight <= scaleDelta.y)
        {
            // Matching aspects also take this branch: an 800x600 image in an 800x600 area gives
            // candidates (800, 600), so the height is fitted, which gives the same size.
            isFixedWidth = false;
        }
        // アスペクト比迷惑オブジェクトと表示エリア矩形窓が無矛盾な時
        //(オブジェクトの方が長く、もしくは、同じ長さのだった場合)
        else if (displayAreaWidth <= scaleDelta.x && scaleDelta.y <= displayAreaHeight)
        {
            isFixedWidth = true;
        }
        // When neither test holds, the initial false is returned and the caller fits the height.
        return isFixedWidth;
    }

    //択一式＋複数選択をmodel answerの形に変換する
    public StringBuilder SelectModelAnswerMessageContentSB(int smallQIdx,
        StringBuilder questionModelTextSB)
    {
        for(var j=0; j < manager.SelectedAnswerLength[smallQIdx]; j++)
        {
            foreach (List<string> answers in manager.EachSelectedModelAnswers[smallQIdx][j])
            {
                foreach (var answer in answers)
                {
                    bool orFlag = false;
                    bool lastAnswersFlag = false;
                    // Answers are compared by string value but sets by list reference. An answer
                    // earlier in its set that equals the set's last answer is therefore also
                    // treated as the end of the set.
                    if (answer == answers.Last()) orFlag = true;
                    if (answers == manager.EachSelectedModelAnswers[smallQIdx][j].Last() &&
                        answer == answers.Last()) lastAnswersFlag = true;

                    questionModelTextSB.Append(MessageSelectModelAnswerText(answer, orFlag, lastAnswersFlag));
                  
                }

            }
        }
        return questionModelTextSB;
    }
      
    //小論文の場合
    public StringBuilder EssayModelAnswerMessageContentSB(int smallQIdx, 
        StringBuilder questionModelTextSB)
    {
        // Appends only the first model answer (index 0) of the small question, with its line
        // breaks removed and one newline added.
        int j = 0;
        questionModelTextSB.Append(MessageEssayModelAnswerText(smallQIdx, j));
        return questionModelTextSB;
    }
    
    //  --------------------------ユーザー回答を文章に加工する--------------------------

    //入力欄問題
    public StringBuilder WordUserAnswerMessageContentSB(int smallQIdx, StringBuilder questionAnswerTextSB)
    {
        // Appends one entry per stored user answer, formatted by MessageWordUserAnswerText.
        // WordAnswerCaptions and WordAnswerOutside need at least as many entries for this small
        // question.
        for(var i=0; i < manager.WordUserAnswers[smallQIdx].Length; i++)
        {
           questionAnswerTextSB.Append(MessageWordUserAnswerText(smallQIdx, i));
        }
        return questionAnswerTextSB;
    }

    //択一式＋複数選択問題
    public StringBuilder SelectUserAnswerMessageContentSB(int smallQIdx, StringBuilder questionAnswerTextSB)
    {
        foreach(List<string> selectedAnswer in manager.EachUserSelectedAnswers[smallQIdx])
        {
            int currentIndex = manager.EachUserSelectedAnswers[smallQIdx].IndexOf(selectedAnswer);

            foreach(string answer in selectedAnswer) 
            {
                if(answer == selectedAnswer.Last()) //reached if this is the final list element  
                {
                    questionAnswerTextSB.Append(answer + "　　");
                }
                else
                { 
                    questionAnswerTextSB.Append(answer + ", ");
                }
            }

        }
        return questionAnswerTextSB;
    }

    //小論文問題
    public StringBuilder EssayUserAnswerMessageContentSB(int smallQIdx, StringBuilder questionAnswerTextSB)
    {
         // Appends each essay answer on its own line, with its internal line breaks removed.
         for(var i=0; i < manager.EssayUserAnswers[smallQIdx].Length; i++)
        {
            questionAnswerTextSB.Append(MessageEssayUserAnswerText(smallQIdx, i));
        }
        return questionAnswerTextSB;
    }

    /// <summary>
    /// Returns the branch name followed by "...", or an empty string when the name is empty or the
    /// list has no entries. When the list is not empty, smallQIdx must be inside it.
    /// </summary>
    public string BranchQuestionNameText(int smallQIdx)
    {
        if (manager.BranchQuestionName.Count > 0)
        {
            if (!String.IsNullOrEmpty(manager.BranchQuestionName[smallQIdx]))
            {
                return manager.BranchQuestionName[smallQIdx] + "...";
            }
            else
            {
                return "";
            }
        }
        else
        {
            return "";
        }
        
    }

    ///////////////////////////////////////////////////////
    //文章表示
    //モデル解答を文章に加工する
    //択一式＋複数選択
    public string MessageSelectModelAnswerText(string answer, bool orFlag, bool lastAnswersFlag)
    {
        // lastAnswersFlag is checked before orFlag, so the final answer ends with full-width
        // spaces rather than "または".
        string answerText;
        if (lastAnswersFlag)
        {
            answerText = answer + "　　";
        }
        else if (orFlag)
        {
            answerText = answer + "または";
        }
        else
        {
            answerText = answer + ", ";
        }

        return answerText;
    }
    //入力欄問題
    public string MessageWordUserAnswerText(int smallQIdx, int answerIndex)
    {
        string wordAnswerCaption = manager.WordAnswerCaptions[smallQIdx][answerIndex];
        string wordAnswerOutside = manager.WordAnswerOutside[smallQIdx][answerIndex];
        string answerText = manager.WordUserAnswers[smallQIdx][answerIndex];
        bool isCaptionFilled = !String.IsNullOrEmpty(wordAnswerCaption);
        bool isOutsideFilled = !String.IsNullOrEmpty(wordAnswerOutside);
        if (isCaptionFilled & isOutsideFilled)
        {
            return wordAnswerCaption + " " + answerText + wordAnswerOutside + "　";
        }
        else if (isCaptionFilled)
        {
            return wordAnswerCaption + " " + answerText + "　";
        }
        else if (isOutsideFilled)
        {
            return answerText + wordAnswerOutside + "　";
        }
        else
        {
            return answerText + "　";
        }         
    }

    /// <summary>
    /// Same four cases as MessageWordUserAnswerText, with the model answer display text in place of
    /// the user's answer.
    /// </summary>
    public string MessageWordModelAnswerText(int smallQIdx, int ansIdx)
    {
        string wordModelAnswerDisplayText = manager.WordModelAnswerDisplayText[smallQIdx][ansIdx];
        string wordAnswerCaption = manager.WordAnswerCaptions[smallQIdx][ansIdx];
        string wordAnswerOutside = manager.WordAnswerOutside[smallQIdx][ansIdx];

        bool isCaptionFilled = !String.IsNullOrEmpty(wordAnswerCaption);
        bool isOutsideFilled = !String.IsNullOrEmpty(wordAnswerOutside);
        if (isCaptionFilled & isOutsideFilled)
        {
            return wordAnswerCaption + " " + wordModelAnswerDisplayText + wordAnswerOutside + "　";
        }
        else if (isCaptionFilled)
        {
            return wordAnswerCaption + " " + wordModelAnswerDisplayText + "　";
        }
        else if (isOutsideFilled)
        {
            return wordModelAnswerDisplayText + wordAnswerOutside + "　";
        }
        else
        {
            return  wordModelAnswerDisplayText + "　";
        }
    }

    /// <summary>
    /// When both the group's first and last captions exist, the text is first~last, then （例） and
    /// the example answer. If either caption is empty, only （例） and the answer are written.
    /// </summary>
    public string MessageNoPerticularFirstText(int smallQIdx, int ansIdx, int lastIdx)
    {
        string wordAnswerCaptions = manager.WordAnswerCaptions[smallQIdx][ansIdx];
        string lastWordAnswerCaptions = manager.WordAnswerCaptions[smallQIdx][lastIdx];
        string wordModelAnswerDisplayText = manager.WordModelAnswerDisplayText[smallQIdx][ansIdx];

        if (!String.IsNullOrEmpty(wordAnswerCaptions) && !String.IsNullOrEmpty(lastWordAnswerCaptions))
        {
            return wordAnswerCaptions + "~" + lastWordAnswerCaptions + "（例）" + wordModelAnswerDisplayText + "　";
        }
        else
        {
            return "（例）" + wordModelAnswerDisplayText + "　";
        }
    }

    /// <summary>
    /// Other group members add only their model answer and a full-width space, with no caption.
    /// </summary>
    public string MessageNoPerticularOtherText(int smallQIdx, int ansIdx)
    {
        return manager.WordModelAnswerDisplayText[smallQIdx][ansIdx] + "　";
    }


    //小論文
    public string MessageEssayModelAnswerText(int smallQIdx, int ansIdx)
    {
        //改行を除く
        string modelAnswer = manager.EssayModelAnswers[smallQIdx][ansIdx]
            .Replace("\r", "").Replace("\n", "");

        // Carriage returns and line feeds are removed first, so each answer takes exactly one line
        // of the built text.
        return modelAnswer + "\n";
    }

    public string MessageEssayUserAnswerText(int smallQIdx, int ansIdx)
    {
        //改行を除く
        string userAnswer = manager.EssayUserAnswers[smallQIdx][ansIdx]
            .Replace("\r", "").Replace("\n", "");

        return userAnswer + "\n";
    }
    ///////////////////////////////////////////////////////
    //指定したTagを持つ全オブジェクトを削除する
    //tagNames.Lengthが0の場合はすべてのオブジェクトを削除する
    public void  DestroyObjectsRelatedTags(Transform parent, string[] tagNames)
    {
        // Destroy takes effect only at the end of the frame, so childCount and the GetChild
        // indexes stay stable through the loop. An empty tagNames destroys every child; otherwise
        // only children whose tag appears in the array are destroyed.
        for(int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (tagNames.Length != 0)
            {
                if (tagNames.Contains(child.tag))
                {
                    Destroy(child.gameObject);
                    //ここにDestroy(child)入れるのダメ、nullになる
                }
            }
            else if (tagNames.Length == 0)
            {
                Destroy(child.gameObject);
            }
            
        }
    }
    
    ////////////////////////////////////////////////////////

    //問題のタイプ別の子問題の数を計算する
    //例えば、Cを４つ持つ大問なら、isNotIncludeNoJudgeがtrue、typeがCの時、4を返す
    //isNotIncludeNoJudgeは、後で判定処置、採点ボタンの表示パターンを切り替えるのに使用
    //もしタイプを混ぜているのなら、isIncludeDummyPanelがtrueとして、問題エリア外にある穴埋めパネルも含めた数とする
    public int EachTypeAllAnswersCount(Questions q, string type, bool isNotIncludeNoJudge = false, bool isDummyPanel = false)
    {
        // Counts answer slots among fields whose type equals type exactly: A adds its
        // answer_column_count, E and F add one per colour, G adds one per area with panels (or,
        // with isDummyPanel, one per area without), and B, C, D and H add one each. Combined types
        // such as AC return 0. Example: two A fields of 3 columns each give 6.
        int count = 0;
        List<AnswerFields> matchedTypesList = q.answer_fields.FindAll(v => v.type == type);
        //複数タイプの場合は終わり
        if (type == "AB" || type == "AC" || type == "BC" || type == "DC" ||type == "EC" ||type == "FC" ||type == "GC")
        {
            return 0;
        }
        foreach (AnswerFields a in matchedTypesList)
        {
            switch (a.type)
            {
                case ("A"):
                    count += a.answer_column_count;
                    break;
                case ("B"):
                    count++;
                    break;
                case ("C"):
                    count++;
                    break;
                case ("D"):
                    count++;
                    break;
                case ("E"):
                    foreach (Colors c in a.colors)
                    {
                        count++;
                    }
                    break;
                case ("F"):
                    foreach (Colors c in a.colors)
                    {
                        count++;
                    }
                    break;
                case ("G"):
                    foreach (Areas n in a.areas)
                    {
                        if (isDummyPanel)
                        {
                            if (n.panel_indexes.Count == 0)
                            {
                                count++;
                            }
                        }
                        else
                        {
                            if (0 < n.panel_indexes.Count)
                            {
                                count++;
                            }
                        }
                    }
                    break;
                case ("H"):
                    count++;
                    break;
            }
        }

        return count;
    }

    //全質問のタイプ別の子問題の数を計算する
    public int EachTypeAnswersCount(AnswerFields a, bool isNotIncludeNoJudge = false, bool isDummyPanel = false)
    {
        // Applies the same per-type rules as EachTypeAllAnswersCount to a single field, without
        // the combined-type check. A type outside A to H counts 0.
        int count = 0;
            switch (a.type)
            {
                case ("A"):
                    count += a.answer_column_count;
                    break;
                case ("B"):
                    count++;
                    break;
                case ("C"):
                    count++;
                    break;
                case ("D"):
                    count++;
                    break;
                case ("E"):
                    foreach (Colors c in a.colors)
                    {
                        count++;
                    }
                    break;
                case ("F"):
                    foreach (Colors c in a.colors)
                    {
                        count++;
                    }
                    break;
                case ("G"):
                    foreach (Areas n in a.areas)
                    {
                        if (isDummyPanel)
                        {
                            if (n.panel_indexes.Count == 0)
                            {
                                count++;
                            }
                        }
                        else
                        {
                            if (0 < n.panel_indexes.Count)
                            {
                                count++;
                            }
                        }
                    }
                    break;
                case ("H"):
                    count++;
                    break;
            }

        return count;        
    }

    //問題のタイプ別の枝問の子問題の数を計算する
    //例えば、大問Aの枝問がCを４つ持つ場合は、isNotIncludeNoJudgeがtrue、typeが"AC"の時、4を返す
    //isNotIncludeNoJudgeは、後で判定処置、採点ボタンの表示パターンを切り替えるのに使用
    public int EachTypeBranchQuestionCount(Questions q, string type, bool isNotIncludeNoJudge = false)
    {
        // Counts matching fields rather than slots, so one A field with 5 columns counts 1 here
        // but 5 in EachTypeAllAnswersCount. Combined types again return 0.
        int count = 0;
        List<AnswerFields> matchedTypesList = q.answer_fields.FindAll(v => v.type == type);
        //複数タイプの場合は終わり
        if (type == "AB" || type == "AC" || type == "BC" || type == "DC" ||type == "EC" ||type == "FC" ||type == "GC")
        {
            return 0;
        }
        
        foreach (AnswerFields a in matchedTypesList)
        {
            switch (a.type)
            {
                case ("A"):
                case ("B"):
                case ("C"):
                case ("D"):
                case ("E"):
                case ("F"):
                case ("G"):
                case ("H"):
                    count++;
                    break;
            }
        }
        return count;
    }

    /// <summary>
    /// For a combined type ending in C, the leading letter is removed from the question's own type:
    /// q.type "AC" with type "AC" becomes "C". Other types are used as passed. The result is true
    /// when any field of that type has judge_type dep_on_question.
    /// </summary>
    public bool IsDepOnQuestion(Questions q, string type)
    {
        if (type == "AC")
        {
            type = q.type.Replace("A", "");
        }
        else if (type == "BC")
        {
            type = q.type.Replace("B", "");
        }
        else if (type == "DC")
        {
            type = q.type.Replace("D", "");
        }
        else if (type == "EC")
        {
            type = q.type.Replace("E", "");
        }
        else if (type == "FC")
        {
            type = q.type.Replace("F", "");
        }
        else if (type == "GC")
        {
            type = q.type.Replace("G", "");
        }

        if (q.answer_fields.FindAll(v => v.type == type).FindAll(v => v.judge_type == "dep_on_question").Count > 0) 
        {
            return true;
        }

        return false;
    }

    //自己採点問題か否かを返す。Cタイプは自己採点と決まっているから、それ以外のAnswerFields.judge_typeがmanualかそうでないか
    public bool IsSelfGradeQuestion(Questions q, string type)
    {
        // C and every combined type ending in C are self-graded whatever the fields say. For other
        // types the question is self-graded if any field, of any type, has judge_type manual.
        bool isSelfGrade = false;

        //A~Gを含まない場合もしくは、自己採点の場合はtrue
        if(type == "C" || type == "AC" || type == "BC" ||type == "DC" ||type == "EC" ||type == "FC" ||type == "GC")
        {
            isSelfGrade = true;
        }
        //それ以外のタイプが存在してる場合かつmanual_judgeが一つでも含まれている場合
        else if (q.answer_fields.FindAll(v => v.judge_type == "manual").Count > 0)      
        {
            isSelfGrade = true;
        }
        else 
        {
            isSelfGrade = false;
        }
        return isSelfGrade;
    }

    //自己採点問題か否かを返す(小問単位)。Cタイプは自己採点と決まっているから、それ以外のAnswerFields.judge_typeがmanualかそうでないか
    public bool IsSelfGradeSmallQuestion(AnswerFields a, string atype)
    {
        // Per-field form: type C is always self-graded; any other type is self-graded only when
        // this field's judge_type is manual.
        bool isSelfGrade = false;

        //A~Gを含まない場合もしくは、自己採点の場合はtrue
        if(atype == "C" )
        {
            isSelfGrade = true;
        }
        //それ以外のタイプが存在してる場合かつmanual_judgeが一つでも含まれている場合
        else if (a.judge_type == "manual")      
        {
            isSelfGrade = true;
        }
        else 
        {
            isSelfGrade = false;
        }
        return isSelfGrade;
    }

    //userタイプがNoneのAnswerFieldsが1つでもあるか否か
    public bool IsNoJudgeQuestion(Questions q)
    {
        // True when any field of the question has judge_type none, whatever its type.
        if (q.answer_fields.FindAll(v => v.judge_type == "none").Count > 0) 
        {
            return true;
        }

        return false;
    }

    //userタイプがNoneのAnswerFieldsが存在するか否かを返す(小問単位)
    public bool IsNoJudgeSmallQuestion(AnswerFields a, string atype)
    {
        // Only types A, B, D, E, F and G can be reported as unjudged; C and H return false even
        // when judge_type is none.
        bool isNoneGrade = false;
        if (atype == "A" || atype == "B" || atype == "D" || atype == "E" || atype == "F" || atype == "G") 
        {
            if (a.judge_type == "none") 
            {
                isNoneGrade = true;
            }
        }
        return isNoneGrade;
    }
    //Questions配列からquestionIdと等しいものの配列のインデックスを返す
    public int GetQuestionIndexFromQuestionId(List<Questions> qs, string questionId)
    {
        // FindIndex returns -1 when no question has this id, so callers must check the result
        // before indexing.
        return qs.FindIndex(v => v.id == questionId);
    }
   
    //SaveQuestions配列から該当するquestionIdのsaveQuestions配列の要素番号を取得
    public int GetSaveIndexFromQuestionId(List<SaveQuestions> sq, string questionId, int qIdx)
    {
        // Falls back to qIdx when the id is not in the save list.
        int index = sq.FindIndex(v => v.question_id == questionId);
        if (index == -1)
            index = qIdx;
        return index;
    }

    //　fileds内の要素の数を返す
    public int AnswerFieldsCount(List<AnswerFields> answerFields, 
        bool isNotIncludeNoJudge = false, bool isIncludeDummyPanel = false)
    {

        // Totals slots over all the given fields using EachTypeAnswersCount's per-type rules,
        // except for G. G always counts areas with panels, and adds the areas without panels when
        // isIncludeDummyPanel is set. Example: a G field with areas holding 2, 0 and 1 panels
        // counts 2, or 3 with dummies included.
        int count = 0;
        //fldはfield(s)の略
 
        foreach(AnswerFields fld in answerFields)
        {
            switch(fld.type)
            {
                case ("A"):
                    count += fld.answer_column_count;
                    break;
                case ("B"):
                case ("C"):
                case ("D"):
                case ("H"):
                    count++;
                    break;
                case ("E"):
                case ("F"):
                    foreach (Colors c in fld.colors)count++;
                    break;
                case ("G"):
                    foreach (Areas n in fld.areas)
                    {
                        if (0 < n.panel_indexes.Count)count++;
                    }
                    if (isIncludeDummyPanel) count += DummyPanelCount(fld.areas);
                    break;              
            }
        }
        return count;
    }

    //areasのうち、panel_indexesが空になるものの数を数える
    public int DummyPanelCount(List<Areas> areas)
    {
        // Counts areas whose panel_indexes list is empty; AnswerFieldsCount adds this number for G
        // fields when dummies are requested.
        int count = 0;
        foreach (Areas n in areas){if (n.panel_indexes.Count == 0) count++;}
        return count;
    }

    /// <summary>
    /// Returns the position of the first entry with this id. If none matches, the loop runs to the
    /// end and returns data.Count, one past the last index, e.g. 3 for a three-entry list.
    /// </summary>
    public int GetSaveDataIndex(string questionId, List<SaveQuestions> data)
    {
        int savedatIndex = 0;

        //引数のdataで保存された　questionDataのquestionIdの塊を先頭から順に回し、
        //引数のquestionIdが何番目にあるかを求める
        foreach (SaveQuestions sq in data)
        {
            if (questionId == sq.question_id)
            {
                break;
            }
            savedatIndex++;
        }
        return savedatIndex;     
    }

    //格納されている画像サイズを取得する
    public float[] ImageHightAndWidth(string imgId)
    {
        // Index 0 holds the height and index 1 the width, each looked up separately. A missing
        // entry falls back to 660 for the height or 1300 for the width, independently of the
        // other.
        float[] imageSize = new float[2];
        if(manager.AllImageHeight.ContainsKey(imgId))
        {
            imageSize[0] = manager.AllImageHeight[imgId];
        }
        else
        {
            imageSize[0] = 660;
        }
        if(manager.AllImageWidth.ContainsKey(imgId))
        {
            imageSize[1] = manager.AllImageWidth[imgId];
        }
        else
        {
            imageSize[1] = 1300;
        }
        return imageSize;
    }

    //ペンカラー取得
    public string GetPenColorCode(string color)
    {
        // Takes a one-based number as text: "3" becomes index 2 and returns the third penColor
        // entry. "0" becomes -1 and returns the default #FFFFFF, as does a number past the end of
        // the list, such as "5". Text that does not parse leaves colorNum at 0, which returns the
        // first entry.
        string colorCode = "#FFFFFF";
        int colorNum = 0;
        try
        {
            colorNum = int.Parse(color) - 1;
        }
        catch(System.Exception)
        {
        }
        if(colorNum != -1)
        {
            if(colorNum < penColor.Length)
            {
                colorCode = penColor[colorNum];
            }
        }

        return colorCode;
    }

    /// <summary>
    /// GetPenColorCode reads this table with a one-based colour number.
    /// </summary>
    private string[] penColor = {
        "#FF1DCE",  //ピンク
        "#6C3082",  //紫
        "#007FFF",  //青
        "#FF9D00"   //オレンジ
    };

    ///////////////////////////////////////////////////////////////////
    //problem_canvasをエディターからゲームに呼び出すために必要
    private const float MinGap = 3f;  // セグメント分割最小距離
    private const float MinRad = 0.1f;  // セグメント分割最小角度
    private const float MinDist = 20f;  // 折れ線最小距離

    /// <summary>
    /// Converts a shape's editor placement into an app-space centre. Circles already store their
    /// centre in left and top. For rect and polyline, left and top mark a corner, so the half size
    /// is rotated by the angle and added. With angle 0, a 100x50 rect at (10, 20) has its centre at
    /// (60, 45) before conversion. Any other geom.type gives Vector2.zero.
    /// </summary>
    public Vector2 GenerateCenterPoint(Geom geom, float width, float height, float editWidth, float editHeight, string type)
    {
        float rad = (float)geom.angle * Mathf.PI / 180f;
        float xGap = 0f;
        float yGap = 0f;
        float rectLeftX = 0f;
        float rectUpY = 0f;
        if (geom.type == "circle")
        {
            rectLeftX = geom.left;
            rectUpY = geom.top;
            return ConvertXYEditToApp(rectLeftX, rectUpY, width, height, editWidth, editHeight);
        }
        else if (geom.type == "rect" || geom.type == "polyline")
        {
            xGap = (geom.width * geom.scaleX) / 2;
            yGap = (geom.height * geom.scaleY) / 2;
            rectLeftX = geom.left - ((Mathf.Cos(rad) * -xGap) + ((-Mathf.Sin(rad) * -yGap)));
            rectUpY = geom.top - ((Mathf.Sin(rad) * -xGap) + (Mathf.Cos(rad) * -yGap));
            return ConvertXYEditToApp(rectLeftX, rectUpY, width, height, editWidth, editHeight);
        }
        return new Vector2();
    }

    /// <summary>
    /// Returns the size in editor units, without app conversion. A circle uses radius times scale
    /// times two per axis; a rect or polyline uses width and height times scale. Other types give
    /// (0, 0).
    /// </summary>
    public Vector2 GenerateShapeSize(Geom geom, float width, float height, float editWidth, float editHeight)
    {
        float shapeWidth = 0f;
        float shapeHeight = 0f;
        if (geom.type == "circle")
        {
            shapeWidth = geom.radius * geom.scaleX * 2;
            shapeHeight = geom.radius * geom.scaleY * 2;
        }
        else if (geom.type == "rect" || geom.type == "polyline")
        {
            shapeWidth = (geom.width * geom.scaleX);
            shapeHeight = (geom.height * geom.scaleY);
        }
        return new Vector2(shapeWidth, shapeHeight);
    }

    /// <summary>
    /// Samples the outline at a fixed angle step d, so neighbouring points lie about MinGap editor
    /// units apart on the larger radius, but the step is never below MinRad radians. Example:
    /// radius 10 gives d = 0.3 and (int)(2π / 0.3) + 1 = 21 points; radius 100 gives 0.03, raised
    /// to 0.1, so 63 points. Each point is offset from the centre (left, top), rotated by the angle
    /// and converted to app space.
    /// </summary>
    public List<Vector2> GenerateEllipse(Geom geom, float width, float height, float editWidth, float editHeight)
    {
        float rad, rx, ry, wx, wy;
        List<Vector2> points = new List<Vector2>();

        rad = (float)geom.angle * Mathf.PI / 180f;
        rx = geom.radius * geom.scaleX;
        ry = geom.radius * geom.scaleY;
        wx = geom.left;
        wy = geom.top;

        float maxR;

        if (rx > ry)
        {
            maxR = rx;
        }
        else
        {
            maxR = ry;
        }

        float d = MinGap / maxR;
        if (d < MinRad)
        {
            d = MinRad;
        }

        for (int i = 0, n = (int)(Mathf.PI * 2f / d) + 1; i < n; i++)
        {
            float th = d * i;

            float dx = Mathf.Cos(th) * rx;
            float dy = -(Mathf.Sin(th) * ry);

            Vector2 rot = Rotate(dx, dy, wx, wy, rad);

            Vector2 aWork = ConvertPointEditToApp(rot, width, height, editWidth, editHeight);

            points.Add(aWork);
        }
        return points;
    }

    /// <summary>
    /// When left and top are both 0, the points are treated as absolute editor coordinates and only
    /// converted. Otherwise they are shifted so the smallest x and y become 0, then scaled, rotated
    /// about (left, top) and converted. Example: points (5, 5) and (15, 10), scale 2, angle 0, at
    /// (100, 50) become (100, 50) and (120, 60) before conversion.
    /// </summary>
    public List<Vector2> GeneratePolygon(Geom geom, float width, float height, float editWidth, float editHeight)
    {
        int numPoints = geom.points.Count;
        List<Vector2> points = new List<Vector2>();
        float rad = (float)geom.angle * Mathf.PI / 180f;
        if (geom.left == 0 && geom.top == 0)
        {
            for (int i = 0; i < numPoints; i++)
            {
                Vector2 point = ConvertXYEditToApp(geom.points[i].x, geom.points[i].y, width, height, editWidth, editHeight);
                points.Add(point);
            }
        }
        else
        {
            float minX = 999999, minY = 999999;
            Vector2 c;
            for (int i = 0; i < numPoints; i++)
            {
                if (minX > geom.points[i].x)
                {
                    minX = geom.points[i].x;
                }
                if (minY > geom.points[i].y)
                {
                    minY = geom.points[i].y;
                }
            }
            for (int i = 0; i < numPoints; i++)
            {
                float x = (geom.points[i].x - minX) * geom.scaleX;
                float y = (geom.points[i].y - minY) * geom.scaleY;
                Vector2 p = Rotate(x, y, geom.left, geom.top, rad);
                Vector2 working = ConvertXYEditToApp(p.x, p.y, width, height, editWidth, editHeight);
                c = new Vector2(working.x, working.y);
                points.Add(c);

            }
        }
        return points;
    }

    /// <summary>
    /// Finds the centre as GenerateCenterPoint does, then rotates the four half-size offsets about
    /// it to get the corners in the order (+,+), (-,+), (-,-), (+,-). The first corner is repeated
    /// as a fifth point so the outline closes. Each point is converted to app space.
    /// </summary>
    public List<Vector2> GenerateRect(Geom geom, float width, float height, float editWidth, float editHeight)
    {
        List<Vector2> points = new List<Vector2>();
        float rad = (float)geom.angle * Mathf.PI / 180f;
        float xGap = (geom.width * geom.scaleX) / 2;
        float yGap = (geom.height * geom.scaleY) / 2;
        float rectLeftX = geom.left - ((Mathf.Cos(rad) * -xGap) + ((-Mathf.Sin(rad) * -yGap)));
        float rectUpY = geom.top - ((Mathf.Sin(rad) * -xGap) + (Mathf.Cos(rad) * -yGap));

        Vector2 p = Rotate(xGap, yGap, rectLeftX, rectUpY, rad);
        points.Add(ConvertPointEditToApp(p, width, height, editWidth, editHeight));
        p = Rotate(-xGap, yGap, rectLeftX, rectUpY, rad);
        points.Add(ConvertPointEditToApp(p, width, height, editWidth, editHeight));
        p = Rotate(-xGap, -yGap, rectLeftX, rectUpY, rad);
        points.Add(ConvertPointEditToApp(p, width, height, editWidth, editHeight));
        p = Rotate(xGap, -yGap, rectLeftX, rectUpY, rad);
        points.Add(ConvertPointEditToApp(p, width, height, editWidth, editHeight));
        p = Rotate(xGap, yGap, rectLeftX, rectUpY, rad);
        points.Add(ConvertPointEditToApp(p, width, height, editWidth, editHeight));
        return points;
    }


    /// <summary>
    /// Rotates the offset (dx, dy) by rad with the standard 2D rotation matrix, then adds the
    /// centre (cx, cy); a zero angle skips the trigonometry. Example: (1, 0) rotated by π/2 about
    /// (10, 10) gives about (10, 11).
    /// </summary>
    public Vector2 Rotate(float dx, float dy, float cx, float cy, float rad)
    {
        if (rad == 0)
        {
            return new Vector2(dx + cx, dy + cy);
        }
        float rotX = (Mathf.Cos(rad) * dx) - (Mathf.Sin(rad) * dy);
        float rotY = (Mathf.Sin(rad) * dx) + (Mathf.Cos(rad) * dy);
        return new Vector2(rotX + cx, rotY + cy);
    }


    /// <summary>
    /// Passes a point's coordinates to ConvertXYEditToApp.
    /// </summary>
    public Vector2 ConvertPointEditToApp(Vector2 p, float width, float height, float editWidth, float editHeight)
    {
        Vector2 worker = ConvertXYEditToApp(p.x, p.y, width, height, editWidth, editHeight);
        return new Vector2(worker.x, worker.y);
    }

    /// <summary>
    /// Maps an editor coordinate into a width-by-height app area letterboxed in the editor canvas.
    /// The app area is fitted inside the editor size at its own aspect, with equal margins on the
    /// sides or at top and bottom. The margin is subtracted, the rest scaled and rounded, and y is
    /// negated. Example: app 2000x1000 in editor 1000x400: 2 is not above 2.5, so the canvas is
    /// 800x400 with a 100 left margin, and editor (500, 200) maps to (1000, -500).
    /// </summary>
    public Vector2 ConvertXYEditToApp(float left, float top, float width, float height, float editWidth, float editHeight)
    {
        float limitLeft, limitTop, canvaWidth, canvaHeight;

        float editRatio = editWidth / editHeight;

        if ((width / height) > editRatio)
        {
            canvaWidth = editWidth;
            canvaHeight = (height * editWidth) / width;
            limitLeft = 0;
            limitTop = (editHeight - canvaHeight) * 0.5f;
        }
        else
        {
            canvaWidth = (width * editHeight) / height;
            canvaHeight = editHeight;
            limitLeft = (editWidth - canvaWidth) * 0.5f;
            limitTop = 0;
        }
        float cvLeft = left - limitLeft;
        float cvTop = top - limitTop;
        return new Vector2((int)Mathf.Round(cvLeft / canvaWidth * width), -(int)Mathf.Round(cvTop / canvaHeight * height));
    }

    /// <summary>
    /// Scales a length by the same factor ConvertXYEditToApp uses on the fitted axis, then rounds.
    /// With app 2000x1000 and editor 1000x400 the height is fitted, so a distance of 40 becomes 40
    /// × 1000 / 400 = 100.
    /// </summary>
    public float ConvertDistEditToApp(float dist, float width, float height, float editWidth, float editHeight)
    {
        float editRatio = editWidth / editHeight;

        if ((width / height) > editRatio)
        {
            return Mathf.Round(dist * width / editWidth);
        }
        else
        {
            return Mathf.Round(dist * height / editHeight);
        }
    }

    /// <summary>
    /// Turns a polyline's points, scaled and offset by left and top, into app points, flipping y
    /// back to positive after ConvertPointEditToApp. A segment longer than 40 editor units gets
    /// floor(length / MinDist) − 1 evenly spaced points inserted, so a 100-unit segment gains
    /// points at 0.2, 0.4, 0.6 and 0.8 of its length. Unlike GeneratePolygon, points are not
    /// shifted by their minimum or rotated.
    /// </summary>
    public List<Vector2> LineComponent(Geom pl, float width, float height, float editWidth, float editHeight)
    {
        List<Points> pts = pl.points;
        float plLeft = pl.left;
        float plTop = pl.top;
        Vector2 plScale = new Vector2(pl.scaleX, pl.scaleY);

        List<Vector2> set = new List<Vector2>();
        Vector2 pt0 = new Vector2();
        Vector2 pt = new Vector2();

        for (int i = 0; i < pts.Count; i++)
        {
            Vector2 pt1 = new Vector2(pts[i].x * plScale.x + plLeft, pts[i].y * plScale.y + plTop);
            if (i == 0)
            {
                pt0 = pt1;
                pt = ConvertPointEditToApp(pt1, width, height, editWidth, editHeight);
                pt.y = pt.y * -1;
                set.Add(pt);
                continue;
            }

            float dist = CalcDist(pt0, pt1);
            if (dist > 40f)
            {
                for (int m = (int)Mathf.Floor(dist / MinDist), j = 1; j < m; j++)
                {
                    float f0 = (float)j / (float)m;
                    Vector2 mPt;
                    mPt.x = pt0.x + f0 * (pt1.x - pt0.x);
                    mPt.y = pt0.y + f0 * (pt1.y - pt0.y);
                    pt = ConvertPointEditToApp(mPt, width, height, editWidth, editHeight);
                    pt.y = pt.y * -1;
                    set.Add(pt);
                }
            }
            pt0 = pt1;
            pt = ConvertPointEditToApp(pt1, width, height, editWidth, editHeight);
            pt.y = pt.y * -1;
            set.Add(pt);
        }
        return set;
    }

    //2点間距離を返す
    public float CalcDist(Vector2 p1, Vector2 p2)
    {
        return Mathf.Sqrt((p1.x - p2.x) * (p1.x - p2.x) + (p1.y - p2.y) * (p1.y - p2.y));
    }

    /// <summary>
    /// Sets the review flag on every question index in qIdx's group, skipping indexes past the end
    /// of ReviewFlagValues. Each member is saved separately, so a group of three writes the JSON
    /// three times. Nothing happens when the group list or the group itself is empty.
    /// </summary>
    public void UpdateReviewStatus(bool isReview, int qIdx)
    {
        if (manager.QuestionGroup.Count > 0 && manager.QuestionGroup[qIdx].Count > 0)
        {
            foreach (int i in manager.QuestionGroup[qIdx])
            {
                //答えの数とフラッグの数が合っていない場合しないように
                if (i < manager.ReviewFlagValues.Length)
                {
                    manager.ReviewFlagValues[i] = isReview;
                    ReviewSaveProcess(i);
                }
            }
        }
    }
    
    /// <summary>
    /// Acts only when qIdx is lower than every index in its group. If qIdx or any member already
    /// has its flag set, qIdx and all members become true; otherwise they all become false, so the
    /// group ends with one shared value. Example: group {3, 4} for qIdx 2, with only flag 4 set,
    /// leaves 2, 3 and 4 all true.
    /// </summary>
    public void UpdateUnChangedreviewFlags(int qIdx)
    {
        if (manager.QuestionGroup.Count > 0 && manager.QuestionGroup[qIdx].Count > 0)
        {
            bool sameGroupQuestionattemptFlag = false;
            if (qIdx < manager.QuestionGroup[qIdx].Min())
            {
                foreach (int i in manager.QuestionGroup[qIdx])
                {
                    if (manager.UnChangedreviewFlags[i] || manager.UnChangedreviewFlags[qIdx])
                    {
                        sameGroupQuestionattemptFlag = true;
                    }
                }
                foreach (int i in manager.QuestionGroup[qIdx])
                {
                    manager.UnChangedreviewFlags[i] = sameGroupQuestionattemptFlag;
                }
                manager.UnChangedreviewFlags[qIdx] = sameGroupQuestionattemptFlag;
            }
        }
    }
    
    /// <summary>
    /// Puts the flag for qIdx and a created-at value into the save data before JsonSave writes it,
    /// so the file holds both changes.
    /// </summary>
    public void ReviewSaveProcess(int qIdx)
    {
        SaveSetting saveSetting = FindObjectOfType<SaveSetting> ();
        saveSetting.SetFlagValueSaveData(qIdx);
        saveSetting.SetCreatedAtSaveData();
        saveSetting.JsonSave();
    }

    /// <summary>
    /// Maps a device model identifier to a generation label in Japanese. Identifiers not listed,
    /// including null, go to the default case and get the generic label.
    /// </summary>
    public string IosGenerationToSystemInfo(string systemIngoDeviceModel)
    {
        string generation = null;

        switch (systemIngoDeviceModel)
        {
            case "iPad1,1":
                generation = "第一世代";
                break;

            case "iPad2,1":
            case "iPad2,2":
            case "iPad2,3":
            case "iPad2,4":
                generation = "第二世代";
                break;

            case "iPad3,1":
            case "iPad3,2":
            case "iPad3,3":
                generation = "第三世代";
                break;

            case "iPad3,4":
            case "iPad3,5":
            case "iPad3,6":
                generation = "第四世代";
                break;

            case "iPad6,11":
            case "iPad6,12":
                generation = "第五世代";
                break;

            case "iPad7,5":
            case "iPad7,6":
                generation = "第六世代";
                break;

            case "iPad7,11":
            case "iPad7,12":
                generation = "第七世代";
                break;

            case "iPad11,6":
            case "iPad11,7":
                generation = "第八世代";
                break;

            case "iPad12,1":
            case "iPad12,2":
                generation = "第九世代";
                break;

            default:
                generation = "不特定世代";
                break;
        }

        return generation;
    }

    /// <summary>
    /// Gives the entry whose key equals control the green fill and white icon, and resets every
    /// other entry to white fill and grey icon. Exactly one button looks active when control
    /// matches a key, and none when it does not. Each Shape needs a child named Image with an Image
    /// component.
    /// </summary>
    public void ActiveModeButton(string control, Dictionary<string, Shapes2D.Shape> lineModeButtonShapes)
    {
        foreach (var kvp in lineModeButtonShapes)
        {
            string key = kvp.Key;
            Shapes2D.Shape model = kvp.Value;
            //描く・消すボタンのスタイルを押されたボタンに合わせて変更する
            if (key == control)
            {
                // writingToolColors keys are the hex forms of their colours; a lookup with any key
                // not in the table throws KeyNotFoundException.
                model.settings.fillColor = writingToolColors["#4F8B54"];
                model.transform.Find("Image").GetComponent<Image>().color = writingToolColors["#FFFFFF"];
            }
            else
            {
                model.settings.fillColor = writingToolColors["#FFFFFF"];
                model.transform.Find("Image").GetComponent<Image>().color = writingToolColors["#B6B8B8"];
            }
        }
    }

    /// <summary>
    /// Only "draw" and "remove" change the mode; any other value leaves isDestroyLineMode as it
    /// was.
    /// </summary>
    public void LineModeButtonClick(string control, TextDraw textDraw)
    {
        //描くボタンが押されたとき
        if (control == "draw")
        {
            textDraw.isDestroyLineMode = false;
        }
        //消すボタンが押されたとき
        else if (control == "remove")
        {
            textDraw.isDestroyLineMode = true;
        }
    }

    /// <summary>
    /// Sets the mode before the button styling, so both end up on draw.
    /// </summary>
    public void SetDefaultLineMode(Dictionary<string, Shapes2D.Shape> lineModeButtonShapes, TextDraw textDraw)
    {
        LineModeButtonClick("draw", textDraw);
        ActiveModeButton("draw", lineModeButtonShapes);
    }

    /// <summary>
    /// When at least one line exists, the remove and clear-all buttons are enabled and styled, and
    /// the remove fill follows the current mode. When none exist, the mode is first reset to draw,
    /// then both buttons are disabled and greyed. lineModeButtons and lineModeButtonShapes must
    /// contain a "remove" entry.
    /// </summary>
    public void ChangeRemoveLineButtonStatus(
        Dictionary<string, Button> lineModeButtons, Dictionary<string, Shapes2D.Shape> lineModeButtonShapes,
        Button destroyButton, Shapes2D.Shape destroyButtonShape, TextDraw textDraw)
    {
        //線描画コードが1つでも存在している場合、消すボタン・全線削除ボタンが活性化
        if (CheckLinesExist(textDraw))
        {
            lineModeButtons["remove"].interactable = true;
            destroyButton.interactable = true;
            //消すボタンが押されているとき
            if (textDraw.isDestroyLineMode)
            {
                lineModeButtonShapes["remove"].settings.fillColor = writingToolColors["#4F8B54"];
            }
            //消すボタンが押されてないとき
            else
            {
                lineModeButtonShapes["remove"].settings.fillColor = writingToolColors["#FFFFFF"];
            }
            lineModeButtonShapes["remove"].settings.outlineColor = writingToolColors["#4F8B54"];
            destroyButtonShape.settings.fillColor = writingToolColors["#FFFFFF"];
            destroyButtonShape.settings.outlineColor = writingToolColors["#4F8B54"];
            
        }
        //線描画コードがすべて存在しない場合、消すボタン・全線削除ボタンが非活性化
        else
        {
            SetDefaultLineMode(lineModeButtonShapes, textDraw);
            lineModeButtons["remove"].interactable = false;
            destroyButton.interactable = false;
            lineModeButtonShapes["remove"].settings.fillColor = writingToolColors["#E8E8E8"];
            lineModeButtonShapes["remove"].settings.outlineColor = writingToolColors["#B6B8B8"];
            destroyButtonShape.settings.fillColor = writingToolColors["#E8E8E8"];
            destroyButtonShape.settings.outlineColor = writingToolColors["#B6B8B8"];
        }
    }

    /// <summary>
    /// Lines count as existing when the TextDraw's child named square0 has any children. If that
    /// child is missing, Find returns null and the access throws.
    /// </summary>
    private bool CheckLinesExist(TextDraw textDraw)
    {
        bool isExist = false;
        if (textDraw.transform.Find("square0").childCount > 0)
        {
            isExist = true;
        }
        return isExist;
    }

    public void ResetLineModeButtonColor(Dictionary<string, Shapes2D.Shape> lineModeButtonShapes)
    {
        lineModeButtonShapes["draw"].settings.fillColor = writingToolColors["#FFFFFF"];
        lineModeButtonShapes["remove"].settings.fillColor = writingToolColors["#FFFFFF"];
        lineModeButtonShapes["draw"].settings.outlineColor = writingToolColors["#4F8B54"];
        lineModeButtonShapes["remove"].settings.outlineColor = writingToolColors["#4F8B54"];
        lineModeButtonShapes["draw"].transform.Find("Image").GetComponent<Image>().color = writingToolColors["#B6B8B8"];
        lineModeButtonShapes["remove"].transform.Find("Image").GetComponent<Image>().color = writingToolColors["#B6B8B8"];
    }

    /// <summary>
    /// True on frames where the left mouse button is held after the frame it went down, which tells
    /// a continuing drag apart from the first press.
    /// </summary>
    public bool JudgeSkipEvent()
    {
        bool isSkipEvent = false;
        if (!Input.GetMouseButtonDown(0) && Input.GetMouseButton(0))
        {
            isSkipEvent = true;
        }

        return isSkipEvent;
    }

    public void ChangeTargetFrameRate(bool isFast)
    {
    }
    //転送された画像などを削除してメモリ解放
    public void ReleaseTextureMemory()
    {
        // Destroys each loaded image object in CATHE_IMAGES, then empties the dictionary so no
        // entries are left pointing at destroyed objects.
        if (CATHE_IMAGES != null)
        {
            foreach (KeyValuePair<string, List<LoadImage>> pair in CATHE_IMAGES)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    Destroy(pair.Value[i].img);
                }
            }
            CATHE_IMAGES.Clear();
        }
    }
    /// <summary>
    /// Drops the references to shared objects and tables; after this, any method that reads
    /// manager, the settings or the colour tables throws.
    /// </summary>
    private void OnDestroy()
    {
        CATHE_IMAGES = null;
        CATHE_BYTES = null;
        manager = null;
        quizSetting = null;
        saveSetting = null;
        canvasWaitCircle = null;
        ca = null;
        studyPrefabPath = null;
        writingToolColors = null;
        penColor = null;
    }
}
