/*
 * Drives a review button that starts a study session made only of questions flagged for review.
 * TermReviewSetting covers one term and ChapterReviewSetting every term in selectedChapter. For
 * each question bundle they take the manager's latest score data when it has a review flag and
 * passes CheckCorrectData, then enable or grey out the button depending on whether anything was
 * found. LoadScene sorts that data, creates one ReviewStudyDataObject per entry with ids, names,
 * questions and save data, strips unflagged questions and loads the next scene. The manager,
 * colours, dialog and path are static and shared by every instance; the first Start that finds
 * manager null fills them, so a Start must have run before either setting method is called.
 */
using Jaltalia;
using Jaltalia.Model;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class ReviewButton : MonoBehaviour
{
    [SerializeField] public TMP_Text reviewButtonText;
    public Workbook selectedWorkbook;
    public Block selectedBlock;
    public Chapter selectedChapter;

    private List<SaveData> reviewDataList;

    public Workbook SelectedWorkbook
    {
        get { return selectedWorkbook; }
        set { selectedWorkbook = value; }
    }
    public Block SelectedBlock
    {
        get { return selectedBlock; }
        set { selectedBlock = value; }
    }
    public Jaltalia.Model.Chapter SelectedChapter
    {
        get { return selectedChapter; }
        set { selectedChapter = value; }
    }

    /// <summary>
    /// 復習する問題のtermを返す
    /// </summary>
    /// <param name="sectionId">セクションID</param>
    /// <param name="termId">タームID</param>
    /// <returns>Term</returns>
    Jaltalia.Model.Term GetReviewTerm(string sectionId, string termId)
    {
        // TermReviewList.cs内からボタン生成時のデータの取得
        if (isTermReviewButton && manager.CurrentTerm != null)
        {
            return manager.CurrentTerm;
        }

        // ChapterReviewList.cs内からボタン生成時のデータの取得
        foreach (var section in SelectedChapter.sections)
        {
            if (section.section_id != sectionId)
            {
                continue;
            }

            foreach (var term in section.terms)
            {
                if (term.term_id != termId)
                {
                    continue;
                }

                return term;
            }
        }

        return null;
    }

    /// <summary>
    /// Only an instance that starts while the static manager is null fills the shared statics;
    /// later instances reuse them, and the colours are parsed from hex once.
    /// </summary>
    void Start()
    {
        if (manager == null)
        {
            manager = GameObject.FindObjectOfType<WorkbooksManager>();
            studyPath = JaltaliaPath.StudyLogPath();
            commonDialog = GameObject.Find("Canvas_CommonDialog");
            ca = commonDialog.GetComponent<CommonDialog>();
            c = new ColorCodeConverter();
            inactiveColor = c.GetColor("#B8E4DC"); //Grayを10パーセント足した
            inactiveColor_shadow = c.GetColor("#86C8BA");
            activeColor = c.GetColor("#3D8C54");
            activeColor_shadow = c.GetColor("#255226");
        }
    }

    private static ColorCodeConverter c;
    private static Color inactiveColor;
    private static Color inactiveColor_shadow;
    private static Color activeColor;
    private static Color activeColor_shadow;
    private static WorkbooksManager manager;
    private static GameObject commonDialog;
    private static CommonDialog ca;
    private static string studyPath;
    /// <summary>
    /// Set in the inspector. True makes GetReviewTerm return the manager's current term, and it
    /// changes how LoadScene handles images that are not downloaded.
    /// </summary>
    [SerializeField] private bool isTermReviewButton;

    /// <summary>
    /// 中項目画面の時の、問題集の復習ボタンのセットアップ
    /// </summary>
    public void ChapterReviewSetting()
    {
        reviewDataList = new List<SaveData>();
        List<string> BundleIdList = new List<string>();
        foreach (Jaltalia.Model.Section section in selectedChapter.sections)
        {
            foreach (Jaltalia.Model.Term term in section.terms)
            {
                BundleIdList.Add(term.question_bundle_id);
            }
        }

        foreach (string BundleId in BundleIdList)
        {
            var reviewData = GetTermReviewData(BundleId);
            if (reviewData != null)
            {
                reviewDataList.Add(reviewData);
            }
        }

        bool IsEnabled;
        Image buttonImage = GetComponent<Image>();
        Shadow buttonShadow = GetComponent<Shadow>();
        if (0 < reviewDataList.Count) //Listの要素数が0以上だったらEnableにする
        {
            IsEnabled = true;
        }
        else
        {
            IsEnabled = false;
        }
        ReviewButtonEnabled(buttonImage, buttonShadow, IsEnabled);

    }

    /// <summary>
    /// 復習ボタンの色の変化処理と、クリック時の処理の有効無効の設定
    /// </summary>
    /// <param name="buttonImage">ボタン上の継承：Image</param>
    /// <param name="buttonShadow">ボタン上の継承：Shadow</param>
    /// <param name="isEnabled">trueで有効にする処理、falseで無効にする処理</param>
    public void ReviewButtonEnabled(Image buttonImage, Shadow buttonShadow, bool isEnabled)
    {
        GameObject haveCanvasObj = transform.root.gameObject;

        // In Drametia mode the button under WorkbooksCanvas is hidden and left untouched, whatever
        // isEnabled is.
        if (Setting.IsDrametia() && haveCanvasObj.name == "WorkbooksCanvas")
        {
            gameObject.SetActive(false);
            return;
        }

        // Colours and the Button's interactable flag change together, so a greyed button also
        // ignores clicks; a Button component must be on the same object.
        if (isEnabled)
        {
            buttonImage.color = activeColor;
            buttonShadow.effectColor = activeColor_shadow;
            GetComponent<Button>().interactable = true;
        }
        else
        {
            buttonImage.color = inactiveColor;
            buttonShadow.effectColor = inactiveColor_shadow;
            GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// 成績データ(SaveData)に[復習あり]の問題があるかどうか
    /// </summary>
    /// <param name="questionBundleId"></param>
    /// <returns></returns>
    private SaveData GetTermReviewData(string questionBundleId)
    {
        SaveData reviewData = null;

        var latestScoreData = manager.FindLatestScoreDataTieQuestionBundleId(questionBundleId);

        if (latestScoreData != null)
        {
            var reviewQuestion = latestScoreData.data.Find(x => x.review_flag == true);
            if (reviewQuestion != null && CheckCorrectData(latestScoreData))
            {
                reviewData = latestScoreData;
            }
        }

        return reviewData;
    }

    /// <summary>
    /// [復習する]ボタンのセットアップ
    /// </summary>
    /// <param name="term">復習ボタンの対象となる小項目データ</param>
    public void TermReviewSetting(Term term)
    {
        reviewDataList = new List<SaveData>();

        string bundleId = term.question_bundle_id;
        var reviewData = GetTermReviewData(bundleId);

        if (reviewData != null)
        {
            reviewDataList.Add(reviewData);
        }

        bool IsEnabled;
        Image buttonImage = GetComponent<Image>();
        Shadow buttonShadow = GetComponent<Shadow>();
        if (0 < reviewDataList.Count) //Listの要素数が0以上だったらEnableにする
        {
            IsEnabled = true;
        }
        else
        {
            IsEnabled = false;
        }
        ReviewButtonEnabled(buttonImage, buttonShadow, IsEnabled);
    }

    /// <summary>
    /// 前処理 → StudyControllerに復習問題に関するデータを引き渡す → Stduyシーンに遷移する
    /// </summary>
    public void LoadScene()
    {
        // Becomes true as soon as one review entry's term is reported as not having finished its
        // image download; the loop stops at that entry.
        bool IsQuestionHavingImageDownloaded = false;
        foreach (var reviewSaveData in reviewDataList)
        {
            if (IsReviewQuestionImageDownloadFinished(reviewSaveData) == false)
            {
                IsQuestionHavingImageDownloaded = true;
                break;
            }
        }

        // Chapter-level buttons stop here and show a dialog whose OK reopens the question list.
        // Term-level buttons carry on and are sent to the loading scene at the end. ca is looked
        // up again if another instance's OnDestroy cleared it.
        if (isTermReviewButton == false && IsQuestionHavingImageDownloaded == true)
        {
            if (ca == null)
            {
                commonDialog = GameObject.Find("Canvas_CommonDialog");
                ca = commonDialog.GetComponent<CommonDialog>();
            }
            ca.initialize("復習問題の中に画像がダウンロードされていないものがあります。\n" +
                          "問題一覧画面から画像のダウンロードを行ってください。", "OK", SceneReloadOpenListQuestion2);
            return;
        }

        // Blank有効化
        GameObject.Find("DetailCanvas").transform.Find("Blank").gameObject.SetActive(true);
        //復習のデータを正規の順番に並び替える（セクションID　→　タームID）
        reviewDataList.Sort((SaveData a, SaveData b) =>
        {
            int comp = string.Compare(a.section_id, b.section_id);
            if ((a.term_id.Length == 5 && b.term_id.Length == 5) || (a.term_id.Length == 5 && b.term_id.Length == 2) || (a.term_id.Length == 2 && b.term_id.Length == 5) || (a.term_id.Length == 2 && b.term_id.Length == 2))
            {
                a.term_id = "a" + a.term_id;
                b.term_id = "a" + b.term_id;
                if (comp == 0)
                {
                    return a.term_id.CompareTo(b.term_id);
                }
                else
                {
                    return comp;
                }
            }
            if (a.term_id.Length == 5 || a.term_id.Length == 2)
            {
                a.term_id = "a" + a.term_id;
                if (comp == 0)
                {
                    return a.term_id.CompareTo(b.term_id);
                }
                else
                {
                    return comp;
                }
            }
            else if (b.term_id.Length == 5 || b.term_id.Length == 2)
            {
                b.term_id = "a" + b.term_id;
                if (comp == 0)
                {
                    return a.term_id.CompareTo(b.term_id);
                }
                else
                {
                    return comp;
                }
            }
            if (comp == 0)
            {
                return a.term_id.CompareTo(b.term_id);
            }
            else
            {
                return comp;
            }
        });

        //DestroyAgain
        var check = GameObject.Find("StudySceneDataObject");
        if (check != null)
        {
            Destroy(check);
            check = null;
        }

        string reviewPrefabpath = "Prefabs/List/IsReviewButton";
        string studyDataObj = "Prefabs/List/ReviewStudyDataObject";
        // ReviewButtonData's Awake marks this instance DontDestroyOnLoad, so the object survives
        // the scene change below with is_review_button set.
        var isReviewButton = (GameObject)Instantiate(Resources.Load(reviewPrefabpath));
        isReviewButton.name = "isReviewButton";
        ReviewButtonData reviewButtonData = isReviewButton.GetComponent<ReviewButtonData>();
        reviewButtonData.is_review_button = true;

        var prefabObj = (GameObject)Resources.Load(studyDataObj);
        int count = 0;
        // Creates one data object per review entry, named with a running index
        // (ReviewStudyDataObject0, ReviewStudyDataObject1, …). GameObject.Find looks it up by that
        // name, so each name must be unique in the scene.
        foreach (var reviewData in reviewDataList)
        {
            if (reviewData.term_id.Contains("a"))
            {
                // Removes every "a" from the term id, which undoes the prefix added during sorting
                // before the id is copied below.
                reviewData.term_id = reviewData.term_id.Replace("a", "");
            }

            var obj = Instantiate(prefabObj);
            obj.name = "ReviewStudyDataObject" + count;

            var studySceneData = GameObject.Find(obj.name).GetComponent<StudySceneReviewData>();
            studySceneData.workbook_id = SelectedWorkbook.workbook_id;
            studySceneData.workbook_name = SelectedWorkbook.workbook_name;
            studySceneData.block_id = SelectedBlock.block_id;
            studySceneData.block_name = SelectedBlock.block_name;
            studySceneData.answer_input_method = SelectedWorkbook.answer_input_method;
            studySceneData.has_memo = SelectedWorkbook.has_memo;
            studySceneData.chapter_id = SelectedChapter.chapter_id;
            studySceneData.chapter_name = SelectedChapter.chapter_name;
            studySceneData.section_id = reviewData.section_id;
            studySceneData.section_name = reviewData.section_name;
            studySceneData.term_id = reviewData.term_id;
            studySceneData.term_name = reviewData.term_name;
            studySceneData.file_name = reviewData.file_name;
            studySceneData.question_bundle_id = reviewData.question_bundle_id;
            // save_data is fetched again from the manager by bundle id, not copied from
            // reviewData.
            studySceneData.save_data = JsonUtility.ToJson(manager.FindLatestScoreDataTieQuestionBundleId(reviewData.question_bundle_id));
            var reviewTerm = GetReviewTerm(reviewData.section_id, reviewData.term_id);
            // If the term cannot be resolved, the method ends here: objects created so far stay,
            // and the cleanup and scene load below do not run.
            if (reviewTerm == null)
            {
                return;
            }
            studySceneData.questions = new List<Questions>();
            foreach (Questions questions in reviewTerm.questions)
            {
                studySceneData.questions.Add(questions);
            }
            studySceneData.is_original_question_bundle = reviewTerm.is_original_question_bundle;
            studySceneData.external_link_params = reviewTerm.external_link_params;
            studySceneData.question_groups = reviewTerm.question_groups;

            studySceneData.isSuspended = false;

            List<int> NoFlagIndexes = new List<int>();
            //復習しなくてよい問題をデータ、遷移時に消して、復習に関する問題だけにするための記述
            //soupDataのquestionsに取り込まれている問題番号は、タイムトライアル、中断解除の予備知識として、元のデータを保持しています。
            NoFlagIndexes = TermNoFlagCalc(reviewData);
            // Indexes arrive ascending, so reversing them removes the highest first and earlier
            // removals do not shift positions still to remove. Example: flags false at 0 and 2 of
            // three questions remove index 2, then 0, leaving the question at 1. Indexes at or
            // past the question count are skipped.
            NoFlagIndexes.Reverse();
            foreach (int index in NoFlagIndexes)
            {
                if (index < studySceneData.questions.Count)
                {
                    studySceneData.questions.RemoveAt(index);
                }
            }


            count++;
        }

        manager.IsGroupAvailableWorkbook();
        PlayerPrefs.SetInt("prev_homework", 0);
        manager.ReleaseSpriteMemory();
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
        // Term-level buttons with images still downloading go to LoadingScene with
        // ImageDownload.isLoadingScene set; every other case goes to StudyScene through
        // FadeManager with 0.25.
        if (isTermReviewButton == true && IsQuestionHavingImageDownloaded == true)
        {
            /** 今、問題の画像をダウンロード中だったら、ダウンロード中シーンに飛ばす処理 */
            ImageDownload.isLoadingScene = true;
            SceneManager.LoadScene("LoadingScene");
        }
        else
        {
            FadeManager.Instance.LoadScene("StudyScene", 0.25f);
        }
    }
    public void SceneReloadOpenListQuestion2()
    {
        manager.OpenListButtonOnClick();
    }

    /// <summary>
    /// 成績データに保存されている\[復習する\]フラグがfalseのIndex配列を抽出
    /// </summary>
    /// <param name="_reviewData"></param>
    /// <returns></returns>
    public List<int> TermNoFlagCalc(SaveData _reviewData)
    {
        List<int> NoFlagIndexes = new List<int>();
        int index = 0;
        foreach (var reviewFlag in _reviewData.data)
        {
            if (reviewFlag.review_flag == false)
            {
                NoFlagIndexes.Add(index);
            }
            index++;
        }
        return NoFlagIndexes;
    }

    /// <summary>
    /// Workbooksで、問題画像が全てダウンロード済みかどうかを確認する
    /// </summary>
    /// <param name="reviewSaveData"></param>
    /// <returns></returns>
    private bool IsReviewQuestionImageDownloadFinished(SaveData reviewSaveData)
    {
        Jaltalia.Model.Term term = GetReviewTerm(reviewSaveData.section_id, reviewSaveData.term_id);
        bool isDownloadFinished = manager.IsQuestionImageDownloadFinished(term);
        return isDownloadFinished;
    }

    /// <summary>
    /// Rekishi_Sekaishi と Chiri_Tankyuの正解不正解を判定するフラグがある
    /// </summary>
    /// <returns></returns>
    private bool CheckCorrectData(SaveData reviewSaveData)
    {
        bool check = true;
        if (reviewSaveData != null)
        {
            var reviewTerm = manager.GetCurrentTerm(reviewSaveData.workbook_id, reviewSaveData.block_id, reviewSaveData.chapter_id, reviewSaveData.section_id, reviewSaveData.term_id);
            if (reviewTerm != null)
            {
                //10分の時間がある場合に、回答した順で並びかえて、正解かその回答がcreated_atが最新か判別
                check = Convert.ToBoolean(manager.CreateAnswerParameterInfoDict(JsonUtility.FromJson<ResultData>(JsonUtility.ToJson(reviewSaveData)), reviewTerm.questions)["IsLatestData"]);
            }
        }

        return check;
    }

    /// <summary>
    /// Also clears the static converter, dialog and path shared by all instances. manager and the
    /// colours stay, so a later Start skips re-initialisation, and LoadScene finds the dialog again
    /// when ca is null.
    /// </summary>
    void OnDestroy()
    {
        reviewButtonText = null;
        selectedWorkbook = null;
        selectedBlock = null;
        selectedChapter = null;
        reviewDataList = null;
        // ColorCodeConverterクリア
        c = null;
        // GameObjectクリア
        commonDialog = null;
        ca = null;
        studyPath = null;
    }
}
