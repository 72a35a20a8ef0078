/*
 * Keeps one in-memory SaveData record of a learner's answers to a question bundle. It moves that
 * record between Manager's answer state, eight per-answer-type helper components, PlayerPrefs and
 * JSON files under the persistent data path. SaveInit must run first: it finds Manager, Controller
 * and the helpers, parses the bundle JSON, resets Manager's history and self-grade collections,
 * and branches into answer, review or app-preview setup. While a question is answered, AutoSave
 * pushes judgement results and on-screen answers into the record and serialises it; AutoLoad
 * parses it back and rebuilds the current question's answer UI. Each question's answers sit in one
 * flat user_answers array that is walked field by field with a running counter.
 * Manager.SaveIndexes maps each 0-based question position to its slot in save.data.
 */
using System.Collections; // コルーチンを扱うのに必要
using System.Collections.Generic; // List, Dictionaryを扱うのに必要
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Text;
using System.Linq;

// 解答をjson形式で保存する際に用いる付属情報
public class SaveSetting : MonoBehaviour
{
    /// <summary>
    /// Content object of CommonAnswerPanel under NoSkillAnswerCanvas; text-type answer UI lives
    /// under it, and DestroyCommonAnswerPanelObjects clears its tagged children before text answers
    /// are reloaded.
    /// </summary>
    private GameObject commonParentObject;
    private string jsonText;
    /// <summary>
    /// Bundle parsed from Manager.QuestionJsonStr in SaveInit; json.questions is indexed by 0-based
    /// question position, while save.data is reached through Manager.SaveIndexes.
    /// </summary>
    private QuestionBundleData json;
    private Manager manager;
    private Controller c;
    /// <summary>
    /// The working save record. JsonLoad replaces this object, so a SaveQuestions reference taken
    /// before a load points into the discarded copy.
    /// </summary>
    private SaveData save;
    private string[] setSelectUserAnswers;
    private string[] setWordUserAnswers;
    private string[] setEssayUserAnswers;
    private bool[] judgeResult;
    private int resultCount;
    private string judgeResultStr;
    /// <summary>
    /// Most recent JSON written by JsonSave or read by JsonLoad; in review mode every JsonLoad
    /// after the first reparses this string instead of the file.
    /// </summary>
    private string saveJsonStr;
    private string loadJsonStr;
    /// <summary>
    /// Built in SaveInit as persistentDataPath/Study/&lt;bundle id&gt;; AnswerFolderDirectoryJudge
    /// creates it and LocalAnswerDataSave writes into it.
    /// </summary>
    public string jsonSaveDataFolderPath;
    public string jsonSaveDataName;
    public string jsonAnswerDataPath;
    /// <summary>
    /// Starts with a slash so it can be appended straight onto jsonSaveDataFolderPath when the
    /// review and preview branches of JsonLoad open the answer file.
    /// </summary>
    public string jsonAnswerDataName;
    private SelectSaveSetting sst;
    private WordSaveSetting wst;
    private EssaySaveSetting est;
    private MarkerSaveSetting mst;
    private TapSaveSetting tst;
    private FreelineSaveSetting fst;
    private DNDSaveSetting dst;
    private CombiSaveSetting cst;
    /// <summary>
    /// True until the review branch of JsonLoad has read the answer file once; after that the
    /// branch only reparses saveJsonStr.
    /// </summary>
    private bool onlyOnceCalledLoadProcess = true;

    /// <summary>
    /// Every other method here relies on the references and collections set up below, so this must
    /// run first. Running it again builds a new record and replaces Manager's history, self-grade
    /// and SaveIndexes collections, dropping their earlier contents.
    /// </summary>
    public void SaveInit()
    {
        // FindObjectOfType returns null when no active object of that type exists, so each helper
        // must be in the scene; a missing one only surfaces when its answer type is reached.
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
        sst = FindObjectOfType<SelectSaveSetting>();
        wst = FindObjectOfType<WordSaveSetting>();
        est = FindObjectOfType<EssaySaveSetting>();
        mst = FindObjectOfType<MarkerSaveSetting>();
        tst = FindObjectOfType<TapSaveSetting>();
        fst = FindObjectOfType<FreelineSaveSetting>();
        dst = FindObjectOfType<DNDSaveSetting>();
        cst = FindObjectOfType<CombiSaveSetting>();

        GameObject contentCanvas = GameObject.Find("NoSkillAnswerCanvas");
        GameObject contentCommon = GameObject.Find("ContentCanvas");
        // GameObject.Find only finds active objects, so NoSkillAnswerCanvas must be active when
        // SaveInit runs, and the CommonAnswerPanel/ViewPort/Content path must exist under it.
        this.commonParentObject = contentCanvas.transform.Find("CommonAnswerPanel/ViewPort/Content").gameObject;
        this.jsonText = manager.QuestionJsonStr;
        // JsonUtility fills QuestionBundleData by field name; json.questions must hold at least
        // QuestionCount entries, since the loops below index it up to that count.
        this.json = JsonUtility.FromJson<QuestionBundleData>(this.jsonText);
        save = new SaveData();
        // These collections start empty because SetSaveIndexes appends to SaveIndexes and
        // UserSelfGradeInithialize fills SelfGradeStatusEachQuestion with Add, which throws on a
        // repeated key.
        manager.LineType = new Dictionary<int, string>();
        manager.EachDragDropUserAnswerHistories = new Dictionary<int, List<List<List<int>>>>();
        manager.EachMarkerUserAnswerHistories = new Dictionary<int, List<String>>();
        manager.EachTapUserAnswerHistories = new Dictionary<int, List<List<List<Vector2>>>>();
        manager.EachFreelineUserAnswerHistories = new Dictionary<int, List<List<List<Vector2>>>>();
        manager.EachConnectTopUserAnswerHistories = new Dictionary<int, List<List<int>>>();
        manager.EachConnectBottomUserAnswerHistories = new Dictionary<int, List<List<int>>>();
        manager.SaveIndexes = new List<int>();
        manager.SelfGradeStatusEachQuestion = new Dictionary<int, Dictionary<int, List<bool>>>();
        manager.EachDragDropDummyFlagList = new List<List<bool>>();

        // One empty SaveQuestions per question gives SetSaveIndexes slots to map in answer mode;
        // in review and preview, JsonLoad replaces this list with the stored one before the
        // indexes are set.
        save.data = new List<SaveQuestions>();
        this.jsonSaveDataFolderPath = Application.persistentDataPath + "/Study/" + manager.QuestionBundleId;
        // Used only by the review and preview branches of JsonLoad; answer mode reads its progress
        // from PlayerPrefs instead.
        this.jsonAnswerDataName = "/" + manager.AnswerDataFileName + ".json";

        for (int i = 0; i < manager.QuestionCount; i++)
        {
            save.data.Add(new SaveQuestions());
        }

        // Review takes precedence over app preview; with neither flag set, the learner is
        // answering.
        if (manager.ReviewDisplayFlag)
        {
            ReviewQuestionSaveInithializeProcess();
        }
        else if (manager.PreviewAnswerDisplayFlag)
        {
            AppliPreviewQuestionSaveInithializeProcess();
        }
        else
        {
            AnswerQuestionSaveInithializeProcess();
        }
    }

    // プレビュー状態のInit処理
    // エディタ確認時
    private void EditorPreviewQuestionSaveInithializeProcess()
    {
    }
    // アプリ確認時
    private void AppliPreviewQuestionSaveInithializeProcess()
    {
        // App preview loads the stored answer file and maps indexes against its data list. It then
        // rebuilds the self-grade flags and canvas strokes but resets no answers, and nothing is
        // saved, because JsonSave does nothing in preview.
        JsonLoad();
        SetSaveIndexes();
        // self_grade_statusの値を読み込むために必要
        UserSelfGradeInithialize();
        // 記述問題で入力された点数の読み込み
        LoadQuestionWritingUserPoints();
    }

    // 復習の場合の解答保存データにおけるInit処理
    private void ReviewQuestionSaveInithializeProcess()
    {
        // The file is read first so SetSaveIndexes maps each question to a slot in the file's data
        // list. Common data and every answer are then reinitialised, so the learner answers again
        // from a blank state. The closing JsonSave only refreshes saveJsonStr and SendSaveData,
        // since review mode skips PlayerPrefs.
        JsonLoad();
        SetSaveIndexes();
        InithializeCommonData();
        AnswerInithialize();
        UserSelfGradeInithialize();
        UserAnswerHistoryInithialize();
        JsonSave();
    }
    // 問題に解答する場合の解答保存データにおけるInit処理
    private void AnswerQuestionSaveInithializeProcess()
    {
        // In answer mode, SaveIndexes are computed against the empty slots created in SaveInit,
        // before any stored progress is loaded.
        AnswerFolderDirectoryJudge();
        SetSaveIndexes();
        InithializeCommonData();
        // Without stored progress, a fully initialised record is saved first. JsonLoad below then
        // replaces the in-memory record with what PlayerPrefs holds, so resumed progress overrides
        // the common data just set.
        if (PlayerPrefs.HasKey("AnswerSaveData") == false)
        {
            AnswerInithialize();
            JsonSave();
        }
        JsonLoad();
        // self_grade_statusの値を読み込むために必要
        UserSelfGradeInithialize();
        // History setup runs after the load, so the helpers receive the resumed SaveQuestions
        // objects rather than the discarded fresh ones.
        UserAnswerHistoryInithialize();
        JsonSave();
    }

    // 解答データフォルダが作成されているか判定し、されていなかったら作成する
    public void AnswerFolderDirectoryJudge()
    {
        // Directory.CreateDirectory also creates any missing parent folders, such as Study.
        if (Directory.Exists(this.jsonSaveDataFolderPath) == false)
        {
            Directory.CreateDirectory(this.jsonSaveDataFolderPath);
        }
    }

    // SaveIndexesのセット
    // 各問題番号ごとのセーブデータのインデックスをセット
    private void SetSaveIndexes()
    {
        // Appends one entry per question in position order, so SaveIndexes[i] names the save.data
        // slot of question i; this relies on SaveInit having emptied the list.
        for (int i = 0; i < manager.QuestionCount; i++)
        {
            Questions q = json.questions[i];
            int index = c.GetSaveIndexFromQuestionId(save.data, q.id, i);
            manager.SaveIndexes.Add(index);
        }
    }

    // 問題ごとに保存データのuser_answersを解答タイプに応じて初期化する
    public void AnswerInithialize()
    {
        // 問題の数だけセーブデータの解答を初期化する
        for (int i = 0; i < manager.QuestionCount; i++)
        {
            // InithializeCommonData must already have run, because it allocates user_answers and
            // sets question_type, which InithializeEvaluationAxesPoints reads.
            int index = manager.SaveIndexes[i];
            Questions q = json.questions[i];
            SaveQuestions sq = save.data[index];
            InithializeEvaluationAxesPoints(i);
            c.AnswerFieldsCount(q.answer_fields, false, false);

            int eachTypeAnswersCount = 0;
            // The freehand lines array is allocated only for F and FC questions; for FC, only the
            // F answers count toward its length.
            if (q.type == "F")
            {
                eachTypeAnswersCount = c.AnswerFieldsCount(q.answer_fields, false, false);
                sq.lines = new Lines[eachTypeAnswersCount];
            }
            else if (q.type == "FC")
            {
                eachTypeAnswersCount = c.EachTypeAllAnswersCount(q, "F", false, false);
                sq.lines = new Lines[eachTypeAnswersCount];
            }

            bool is_no_judge = c.IsNoJudgeQuestion(q);
            // Stored on the record so SetUserAnswerResult can later tell that only essay results
            // should overwrite answer_result.
            sq.no_judge_flag = is_no_judge;

            // count_start is the position in the flat user_answers array and keeps rising across
            // fields; for example, fields with 2 and 3 slots fill positions 0-1 and then 2-4.
            int count_start = 0;
            // 問題の解答フィールドの数だけセーブデータの解答を初期化する
            for (int j = 0; j < q.answer_fields.Count; j++)
            {
                AnswerFields a = q.answer_fields[j];
                string a_type = a.type;
                // Number of slots this field takes in the flat array; the inner loop advances
                // count_start by exactly this much.
                int each_type_answers_count = c.EachTypeAnswersCount(a, false, false);
                // 各問題タイプの解答数分セーブデータを初期化
                for (int ans_c = 0; ans_c < each_type_answers_count; count_start++, ans_c++)
                {
                    // Every slot gets a new UserAnswers with answer_result false, including slots
                    // whose type case below does nothing more.
                    sq.user_answers[count_start] = new UserAnswers();
                    sq.user_answers[count_start].answer_result = false;
                    UserAnswers u = sq.user_answers[count_start];
                    bool is_self_grade_small_question = c.IsSelfGradeSmallQuestion(a, a_type);
                    switch (a_type)
                    {
                        // Each case letter calls its own helper: A word, C essay, D marker, E tap,
                        // F freeline, G drag-and-drop and H connect-line, while B is handled by
                        // the select helper elsewhere. C and H never call NoJudgeInithialize, so
                        // their answer_result stays false.
                        case "A":
                            NoJudgeInithialize(u, is_no_judge);
                            SelfGradeDataInithialize(u, is_self_grade_small_question);
                            wst.WordSaveDataInithialize(u);
                            break;
                        case "B":
                            NoJudgeInithialize(u, is_no_judge);
                            SelfGradeDataInithialize(u, is_self_grade_small_question);
                            break;
                        case "C":
                            SelfGradeDataInithialize(u, is_self_grade_small_question);
                            est.EssaySaveDataInithialize(u);
                            break;
                        // Media types G, D, F, E and H set up their data only when they are the
                        // question's first answer field; in any later field they keep only the
                        // blank UserAnswers.
                        case "G":
                            if (j == 0)
                            {
                                NoJudgeInithialize(u, is_no_judge);
                                SelfGradeDataInithialize(u, is_self_grade_small_question);
                                dst.DragDropSaveDataInithialize(u);
                                int dummy_count = c.DummyPanelCount(a.areas);
                                // The dummy panel count comes from the field's areas, and that
                                // data is attached to the question record rather than to a single
                                // answer slot.
                                dst.DummyDragDropPanelDataInithialize(sq, dummy_count);
                            }
                            break;
                        case "D":
                            if (j == 0)
                            {
                                NoJudgeInithialize(u, is_no_judge);
                                SelfGradeDataInithialize(u, is_self_grade_small_question);
                                mst.MarkerSaveDataInithialize(a, u);
                            }
                            break;
                        case "F":
                            if (j == 0)
                            {
                                NoJudgeInithialize(u, is_no_judge);
                                SelfGradeDataInithialize(u, is_self_grade_small_question);
                                // Strokes are stored at the field-local position ans_c; because
                                // this runs only for the first field, ans_c equals count_start
                                // here.
                                sq.lines[ans_c] = new Lines();
                                Lines line = sq.lines[ans_c];
                                fst.FreelineSaveDataInithialize(line);
                            }
                            break;
                        case "E":
                            if (j == 0)
                            {
                                NoJudgeInithialize(u, is_no_judge);
                                SelfGradeDataInithialize(u, is_self_grade_small_question);
                                tst.TapSaveDataInithialize(u);
                            }
                            break;
                        case "H":
                            if (j == 0)
                            {
                                SelfGradeDataInithialize(u, is_self_grade_small_question);
                                cst.ConnectLineSaveDataInithialize(u);
                            }
                            break;
                    }
                }
            }
        }
    }

    // 判定対象でない問題かどうかで、採点ステータスを初期化する
    public void NoJudgeInithialize(UserAnswers u, bool isNone)
    {
        // No-judge questions start with answer_result true, so their answers already count as
        // correct; SetUserAnswerResult later overwrites only their essay slots.
        if (isNone)
        {
            u.answer_result = true;
        }
        else
        {
            u.answer_result = false;
        }
    }

    // 自己採点問題なら、自己採点ステータスをfalseにする
    // それ以外ならtrueの状態にしておく
    public void SelfGradeDataInithialize(UserAnswers u, bool isManual)
    {
        // self_grade_status true means nothing is waiting for manual grading; only self-graded
        // small questions start at false, and UserSelfGradeInithialize copies these flags into
        // Manager.
        if (isManual)
        {
            u.self_grade_status = false;
        }
        else
        {
            u.self_grade_status = true;
        }
    }

    // セーブデータの共通情報と各問題の基本情報を初期化する
    public void InithializeCommonData()
    {
        // Resets the record-wide fields from Manager. In answer mode this runs before JsonLoad, so
        // stored progress replaces these values there.
        save.workbook_id = manager.WorkBookId;
        save.block_id = manager.BlockId;
        save.chapter_id = manager.ChapterId;
        save.section_id = manager.SectionId;
        save.term_id = manager.TermId;
        save.workbook_name = manager.WorkbookTitle;
        save.block_name = manager.BlockTitle;
        save.chapter_name = manager.ChapterTitle;
        save.section_name = manager.SectionTitle;
        save.term_name = manager.TermTitle;
        save.judge_status = false;
        // PlayerPrefs.GetInt returns 0 for a missing key, so anything other than a stored 1 counts
        // as not homework.
        if (PlayerPrefs.GetInt("prev_homework") == 1)
        {
            save.is_homework = true;
        }
        else
        {
            save.is_homework = false;
        }
        // Question numbers here and in Manager.CurrentQuestionIndex are 1-based; the methods that
        // index arrays subtract 1.
        save.last_question_number = 1;
        manager.CurrentQuestionIndex = 1;
        save.is_original_question_bundle = manager.IsOriginalQuestionBundle;
        save.question_bundle_id = manager.QuestionBundleId;
        // One history cursor per question, each starting at 0.
        manager.CurrentHistoryIndex = new int[manager.QuestionCount];
        for (int i = 0; i < manager.QuestionCount; i++)
        {
            Questions q = json.questions[i];
            int index = manager.SaveIndexes[i];
            // question_id and version tie the slot to its bundle question.
            save.data[index].question_id = q.id;
            save.data[index].question_version = q.version;
            // 解答フィールドの配列の値の数を取得
            int text_answer_application_details_count = c.AnswerFieldsCount(q.answer_fields, false, false);
            // A new array sized to every answer slot of the question; AnswerInithialize must fill
            // it before anything reads a slot.
            save.data[index].user_answers = new UserAnswers[text_answer_application_details_count];
            save.data[index].review_flag = false;
            save.data[index].question_number = c.GetQuestionIndexFromQuestionId(json.questions, q.id);
            save.data[index].question_type = q.type;
            save.data[index].user_answer_status = false;
            manager.CurrentHistoryIndex[i] = 0;
        }
    }

    // 自己採点ステータスの値の更新
    public void UserSelfGradeStatusUpdate()
    {
        // Acts only once answers have been judged. For each question it first decides whether the
        // question is forced incorrect, then refreshes the self-grade flag of every essay slot and
        // of freeline slots in the first field.
        if (manager.JudgeStatus)
        {
            for (int i = 0; i < manager.QuestionCount; i++)
            {
                int currentQuestionIndex = i;
                int index = manager.SaveIndexes[currentQuestionIndex];
                SaveQuestions sq = save.data[index];
                Questions q = json.questions[currentQuestionIndex];
                List<AnswerFields> textAnswerApplicationDetails = json.questions[currentQuestionIndex].answer_fields;
                int user_answer_count = 0;

                // Set when, for a question whose JudgeTypes entry is true, any non-essay field
                // passes IsPrevEssayFieldIncorrect; the result then applies to every essay slot of
                // that question.
                bool isForcedIncorrect = false;
                for (int ch_a_num = 0; ch_a_num < textAnswerApplicationDetails.Count; ch_a_num++)
                {
                    AnswerFields a = textAnswerApplicationDetails[ch_a_num];
                    int eachTypeAnswersCount = c.EachTypeAnswersCount(a, false, false);
                    if (manager.JudgeTypes[i] && a.type != "C" && IsPrevEssayFieldIncorrect(currentQuestionIndex, ch_a_num, eachTypeAnswersCount) == true)
                    {
                        isForcedIncorrect = true;
                    }
                }

                for (int ch_a_num = 0; ch_a_num < textAnswerApplicationDetails.Count; ch_a_num++)
                {
                    AnswerFields a = textAnswerApplicationDetails[ch_a_num];
                    int eachTypeAnswersCount = c.EachTypeAnswersCount(a, false, false);
                    // user_answer_count walks the flat slot array across all fields, in the same
                    // order AnswerInithialize filled it.
                    for (int each_type_answer_num = 0; each_type_answer_num < eachTypeAnswersCount; user_answer_count++, each_type_answer_num++)
                    {
                        UserAnswers u = sq.user_answers[user_answer_count];
                        string aType = a.type;
                        switch (aType)
                        {
                            case "C":
                                EssaySelfGradeStatusUpdate(u, currentQuestionIndex, ch_a_num, each_type_answer_num, isForcedIncorrect);
                                break;
                            case "F":
                                // Freeline strokes exist only for F as the first field, and
                                // sq.lines is indexed field-locally.
                                if (ch_a_num == 0)
                                {
                                    Lines l = save.data[index].lines[each_type_answer_num];
                                    FreelineSelfGradeStatusUpdate(u, l, currentQuestionIndex, ch_a_num, each_type_answer_num);
                                }
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// currentQuestionIndex + 1 is the 1-based key of SelfGradeStatusEachQuestion, smallQIdx is the
    /// field and i the slot within it. The indexer throws KeyNotFoundException if
    /// UserSelfGradeInithialize did not create that entry.
    /// </summary>
    public void EssaySelfGradeStatusUpdate(UserAnswers u, int currentQuestionIndex, int smallQIdx, int i, bool isForcedIncorrect)
    {
        bool current_flag = manager.SelfGradeStatusEachQuestion[currentQuestionIndex + 1][smallQIdx][i];
        // An empty essay, or a question forced incorrect, needs no manual grading and is marked
        // graded; otherwise the flag the learner set in Manager is kept and copied into the
        // record.
        if (u.essay_user_answer == "" || isForcedIncorrect)
        {
            u.self_grade_status = true;
        }
        else
        {
            u.self_grade_status = current_flag;
        }

        SelfGradeStatusEachQuestionUpdate(u, currentQuestionIndex, smallQIdx, i);
    }
    public void FreelineSelfGradeStatusUpdate(UserAnswers u, Lines l, int currentQuestionIndex, int smallQIdx, int i)
    {
        bool current_flag = manager.SelfGradeStatusEachQuestion[currentQuestionIndex + 1][smallQIdx][i];
        // A freeline slot with no points has nothing to grade, so it counts as graded.
        if (l.points.Count == 0)
        {
            u.self_grade_status = true;
        }
        else
        {
            u.self_grade_status = current_flag;
        }

        SelfGradeStatusEachQuestionUpdate(u, currentQuestionIndex, smallQIdx, i);
    }

    /// <summary>
    /// Writes the flag back into Manager and keeps UnscoredProblemNumberList in step. The 1-based
    /// question number stays listed while any flag of any field is false and is removed once all
    /// are true; the Contains checks prevent duplicates.
    /// </summary>
    private void SelfGradeStatusEachQuestionUpdate(UserAnswers u, int currentQuestionIndex, int smallQIdx, int i)
    {
        manager.SelfGradeStatusEachQuestion[currentQuestionIndex + 1][smallQIdx][i] = u.self_grade_status;
        // 一番外側のKVPのdictの全てのvalueのbool全てがtrueなら自己採点済みとする
        if (!manager.SelfGradeStatusEachQuestion[currentQuestionIndex + 1].All(dict => dict.Value.All(value => value == true)))
        {
            if (manager.UnscoredProblemNumberList.Contains(currentQuestionIndex + 1) == false)
            {
                manager.UnscoredProblemNumberList.Add(currentQuestionIndex + 1);
            }
        }
        else
        {
            if (manager.UnscoredProblemNumberList.Contains(currentQuestionIndex + 1))
            {
                manager.UnscoredProblemNumberList.Remove(currentQuestionIndex + 1);
            }
        }
    }

    /// <summary>
    /// Returns true only when no stored self-grade flag of the field is false (or the field has no
    /// entry) and at least one judgement result of the field is false. Example: flags [true, true]
    /// with results [true, false] give true; flags [true, false] give false whatever the results.
    /// </summary>
    public bool IsPrevEssayFieldIncorrect(int currentQuestionIndex, int smallQIdx, int eachTypeAnswersCount)
    {
        bool isForcedIncorrect = true;
        if (manager.SelfGradeStatusEachQuestion.ContainsKey(currentQuestionIndex + 1) && manager.SelfGradeStatusEachQuestion[currentQuestionIndex + 1].ContainsKey(smallQIdx))
        {
            if (manager.SelfGradeStatusEachQuestion[currentQuestionIndex + 1][smallQIdx].Any(value => value == false))
            {
                isForcedIncorrect = false;
            }
        }
        // All on an empty list is true, so a field with no judgement results is never forced
        // incorrect.
        if (manager.JudgementResultList[currentQuestionIndex][smallQIdx].All(value => value == true))
        {
            isForcedIncorrect = false;
        }
        return isForcedIncorrect;
    }

    // 小問単位で未解答・解答済みを判定し、更に大問単位で解答済みかを判定する
    // 大問を解答している場合は、大問解答セーブデータのuser_answer_statusをtrueにする
    public void UserAnswerStatusJudge()
    {
        // Judges only the current question. Each field's type helper returns a count, which the
        // two checks below compare with the field's slot count to decide whether the field was
        // touched and whether it is complete.
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        int index = manager.SaveIndexes[currentQuestionIndex];
        SaveQuestions sq = save.data[index];
        Questions q = json.questions[currentQuestionIndex];
        int save_all_user_answer_count = sq.user_answers.Length;
        List<AnswerFields> textAnswerApplicationDetails = q.answer_fields;
        List<bool> UserAnswerStatusFlags = new List<bool>();
        List<bool> IsAllSmallQuestionAnswerFlags = new List<bool>();

        int user_answer_count = 0;
        // Without an AnswerTypeList entry both flag lists stay empty: the question is marked
        // unanswered, yet All on the empty list makes it count as having every small question
        // answered.
        if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
        {
            foreach (KeyValuePair<int, string> aTypes in manager.AnswerTypeList[currentQuestionIndex])
            {
                int userAnswerStatusCount = 0;
                int userAnswerStatusDummyCount = 0;
                int eachSmallQKeyValue = aTypes.Key;
                AnswerFields a = textAnswerApplicationDetails[eachSmallQKeyValue];
                string aType = aTypes.Value;
                int eachTypeAnswersCount = c.EachTypeAnswersCount(a, false, false);
                int dummyAreasCount = 0;
                for (int each_type_answer_num = 0; each_type_answer_num < eachTypeAnswersCount; user_answer_count++, each_type_answer_num++)
                {
                    UserAnswers u = sq.user_answers[user_answer_count];
                    switch (aType)
                    {
                        case "A":
                            userAnswerStatusCount += wst.WordAnswerStatusCount(u);
                            break;
                        case "B":
                            userAnswerStatusCount += sst.SelectAnswerStatusCount(u);
                            break;
                        case "C":
                            userAnswerStatusCount += est.EssayAnswerStatusCount(u);
                            break;
                        case "G":
                            if (eachSmallQKeyValue == 0)
                            {
                                userAnswerStatusCount += dst.DragDropAnswerStatusCount(u);
                            }
                            break;
                        case "D":
                            if (eachSmallQKeyValue == 0)
                            {
                                userAnswerStatusCount += mst.MarkerAnswerStatusCount(u);
                            }
                            break;
                        case "E":
                            if (eachSmallQKeyValue == 0)
                            {
                                userAnswerStatusCount += tst.TapAnswerStatusCount(u);
                            }
                            break;
                        case "H":
                            if (eachSmallQKeyValue == 0)
                            {
                                userAnswerStatusCount += cst.ConnectAnswerStatusCount(u);
                            }
                            break;
                    }
                }

                // Dummy drop areas and freeline strokes live in arrays on the question record, so
                // they are counted once per field rather than per slot.
                if (aType == "G" && eachSmallQKeyValue == 0)
                {
                    dummyAreasCount = c.DummyPanelCount(a.areas);
                    DummyDropAnswers[] dummys = sq.dummy_drop_answers;
                    userAnswerStatusDummyCount += dst.DummyDragDropAnswerStatusCount(dummys);
                }
                else if (aType == "F" && eachSmallQKeyValue == 0)
                {
                    Lines[] ls = sq.lines;
                    userAnswerStatusCount += fst.FreelineAnswerStatusCount(ls);
                }
                UserAnswerStatusFlags.Add(IsUserAnswerStatus(userAnswerStatusCount, userAnswerStatusDummyCount, aType, eachTypeAnswersCount, dummyAreasCount));
                IsAllSmallQuestionAnswerFlags.Add(IsAllSmallQuestionAnswerStatus(userAnswerStatusCount, userAnswerStatusDummyCount, aType, eachTypeAnswersCount, dummyAreasCount));
            }
        }
        // いずれかの小問が解答を行っていたら、解答済み
        if (UserAnswerStatusFlags.Contains(true))
        {
            sq.user_answer_status = true;
            // Manager.UserAnswerStatus is indexed by 0-based question position, like the other
            // Manager lists used here.
            manager.UserAnswerStatus[currentQuestionIndex] = true;
        }
        else
        {
            sq.user_answer_status = false;
            manager.UserAnswerStatus[currentQuestionIndex] = false;
        }

        // 全ての小問が解答済みかを判定する
        if (IsAllSmallQuestionAnswerFlags.All(v => v == true))
        {
            manager.IsAllSmallQuestionAnswer[currentQuestionIndex] = true;
        }
        else
        {
            manager.IsAllSmallQuestionAnswer[currentQuestionIndex] = false;
        }
        // 終わったらみんなnullにすること
        sq = null;
        q = null;
        textAnswerApplicationDetails = null;
        UserAnswerStatusFlags = null;
        IsAllSmallQuestionAnswerFlags = null;
    }
    /// <summary>
    /// For A, B, C, E, F and H a field is complete only when its count is 0. For D any nonzero
    /// count makes it complete. For G it is complete unless both counts equal their totals, so a
    /// touched G field is also complete. Example: an A field with count 0 is complete and one with
    /// count 1 is not. Any other letter returns false.
    /// </summary>
    private bool IsAllSmallQuestionAnswerStatus(int count, int dummyCount, string aType, int eachTypeAnswersCount, int dummyAreasCount)
    {
        bool isAllSmallQuestionAnswer = false;
        if (aType == "A" || aType == "B" || aType == "C" || aType == "E" || aType == "F" || aType == "H")
        {
            if (count == 0)
            {
                isAllSmallQuestionAnswer = true;
            }
            else
            {
                isAllSmallQuestionAnswer = false;
            }
        }
        else if (aType == "D")
        {
            if (count == 0)
            {
                isAllSmallQuestionAnswer = false;
            }
            else
            {
                isAllSmallQuestionAnswer = true;
            }
        }
        else if (aType == "G")
        {
            if (count == eachTypeAnswersCount && dummyCount == dummyAreasCount)
            {
                isAllSmallQuestionAnswer = false;
            }
            else
            {
                isAllSmallQuestionAnswer = true;
            }
        }
        return isAllSmallQuestionAnswer;
    }
    /// <summary>
    /// Decides whether the field was touched at all. For A, B, C, E, F and H a count equal to the
    /// slot count means untouched, so 1 of 3 gives true and 3 of 3 gives false. D counts as touched
    /// with any nonzero count, and G uses the same test as its completeness check. Any other letter
    /// returns false.
    /// </summary>
    private bool IsUserAnswerStatus(int count, int dummyCount, string aType, int eachTypeAnswersCount, int dummyAreasCount)
    {
        bool isUserAnswer = false;
        if (aType == "A" || aType == "B" || aType == "C" || aType == "E" || aType == "F" || aType == "H")
        {
            if (count == eachTypeAnswersCount)
            {
                isUserAnswer = false;
            }
            else
            {
                isUserAnswer = true;
            }
        }
        else if (aType == "D")
        {
            if (count == 0)
            {
                isUserAnswer = false;
            }
            else
            {
                isUserAnswer = true;
            }
        }
        else if (aType == "G")
        {
            if (count == eachTypeAnswersCount && dummyCount == dummyAreasCount)
            {
                isUserAnswer = false;
            }
            else
            {
                isUserAnswer = true;
            }
        }
        return isUserAnswer;
    }

    // 問題ごとの復習フラグの保存
    public void ReviewQuestionSave(int questionIndex, bool reviewFlag)
    {
        // Changes only the in-memory record; the flag reaches PlayerPrefs at the next JsonSave.
        int index = manager.SaveIndexes[questionIndex];
        save.data[index].review_flag = reviewFlag;
    }

    public void ReactionSave(int questionIndex, int num)
    {
        int index = manager.SaveIndexes[questionIndex];
    }

    // 問題ごとの評価項目の点数を初期化する
    public void InithializeEvaluationAxesPoints(int questionIndex)
    {
        // Rebuilds one EvaluationAxesPoints per axis listed in Manager.EvaluationAxes for the
        // question, with solved reset to 0 and quota set to the number of scorable slots.
        int index = manager.SaveIndexes[questionIndex];
        SaveQuestions sq = save.data[index];
        Questions q = json.questions[questionIndex];

        int evaluation_axes_count = manager.EvaluationAxes[questionIndex].Length;

        sq.evaluation_axes_points = new EvaluationAxesPoints[evaluation_axes_count];

        for (int j = 0; j < evaluation_axes_count; j++)
        {
            sq.evaluation_axes_points[j] = new EvaluationAxesPoints();
            EvaluationAxesPoints eap = sq.evaluation_axes_points[j];
            eap.type = manager.EvaluationAxes[questionIndex][j];
            eap.solved = 0;
            // For the essay-combined types AC, BC, FC, DC and GC, a no-judge question counts only
            // its essay slots toward the quota; EC and all other types use the general count.
            if (sq.question_type == "AC" || sq.question_type == "BC" || sq.question_type == "FC" || sq.question_type == "DC" || sq.question_type == "GC")
            {
                if (c.IsNoJudgeQuestion(q))
                {
                    eap.quota = c.EachTypeAllAnswersCount(q, "C", false, false);
                }
                else
                {
                    eap.quota = c.AnswerFieldsCount(q.answer_fields, false, true);
                }
            }
            else
            {
                eap.quota = c.AnswerFieldsCount(q.answer_fields, false, true);
            }
        }
    }

    // セーブデータをjsonにして保存する
    public void JsonSave()
    {
        // Nothing is written while the grade-result screen or the app preview is shown. Otherwise
        // the record is serialised pretty-printed into saveJsonStr and SendSaveData, and outside
        // review it is also stored under the PlayerPrefs key AnswerSaveData, which JsonLoad reads
        // back in answer mode.
        if (!manager.DisplayGradeResultScreenFlg && !manager.PreviewAnswerDisplayFlag)
        {
            this.saveJsonStr = JsonUtility.ToJson(this.save, true);
            manager.SendSaveData = this.saveJsonStr;
            if (!manager.ReviewDisplayFlag)
            {
                PlayerPrefs.SetString("AnswerSaveData", this.saveJsonStr);
                // PlayerPrefs.Save writes pending preferences to disk, so progress survives even
                // if the app closes without a normal quit.
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// The order matters. Solved counts and answer_result come from Manager's judgement results,
    /// then the helpers copy on-screen answers into user_answers, and only then do the status,
    /// self-grade and character-limit checks read those answers. Serialisation comes last so the
    /// stored JSON holds every change.
    /// </summary>
    public void AutoSave()
    {
        EvalueationAxesPointsCalc();
        SetUserAnswerResult();
        EachQuestionTypeUserAnswerDataSave();
        UserAnswerStatusJudge();
        UserSelfGradeStatusUpdate();
        SetEssayCharacterLimitOverNumberList();
        SetCreatedAtSaveData();
        JsonSave();
    }

    // 現在問題の問題のタイプごとによる解答情報の保存処理を行う
    public void EachQuestionTypeUserAnswerDataSave()
    {
        // Manager.CurrentQuestionIndex is 1-based, so it is shifted down before indexing
        // json.questions and SaveIndexes.
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        int index = manager.SaveIndexes[currentQuestionIndex];
        List<AnswerFields> textAnswerApplicationDetails = json.questions[currentQuestionIndex].answer_fields;
        SaveQuestions sq = save.data[index];

        if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
        {
            EachTypeAnswerSave(currentQuestionIndex, sq, textAnswerApplicationDetails);
        }
        textAnswerApplicationDetails = null;
        sq = null;
    }

    /// <summary>
    /// Walks the fields in AnswerTypeList order while advancing one flat counter through
    /// user_answers, so that order must match the order AnswerInithialize used. Text types save
    /// every slot; media types save only as the first field.
    /// </summary>
    public void EachTypeAnswerSave(int currentQuestionIndex, SaveQuestions sq, List<AnswerFields> alist)
    {
        int user_answer_count = 0;
        foreach (KeyValuePair<int, string> aTypes in manager.AnswerTypeList[currentQuestionIndex])
        {
            int eachSmallQKeyValue = aTypes.Key;
            string aType = aTypes.Value;
            AnswerFields a = alist[eachSmallQKeyValue];
            int eachTypeAnswersCount = c.EachTypeAnswersCount(a, false, false);
            for (int each_type_answer_num = 0; each_type_answer_num < eachTypeAnswersCount; user_answer_count++, each_type_answer_num++)
            {
                UserAnswers u = sq.user_answers[user_answer_count];
                switch (aType)
                {
                    case "A":
                        wst.WordUserAnswerSave(u, eachSmallQKeyValue, each_type_answer_num);
                        break;
                    case "B":
                        sst.SelectUserAnswerSave(u, eachSmallQKeyValue, each_type_answer_num);
                        break;
                    case "C":
                        est.EssayUserAnswerSave(u, eachSmallQKeyValue, each_type_answer_num);
                        break;
                    case "G":
                        if (eachSmallQKeyValue == 0)
                        {
                            dst.DragDropUserAnswerSave(u, eachSmallQKeyValue, each_type_answer_num);
                        }
                        break;
                    case "D":
                        if (eachSmallQKeyValue == 0)
                        {
                            mst.MarkerUserAnswerSave(u, eachSmallQKeyValue, each_type_answer_num);
                        }
                        break;
                    case "E":
                        if (eachSmallQKeyValue == 0)
                        {
                            tst.TapUserAnswerSave(u, eachSmallQKeyValue, each_type_answer_num);
                        }
                        break;
                    case "H":
                        if (eachSmallQKeyValue == 0)
                        {
                            cst.ConnectLineUserAnswerSave(u, eachSmallQKeyValue, each_type_answer_num);
                        }
                        break;
                }
            }

            // Freeline strokes and dummy drop answers are arrays on the question record, so each
            // is saved once per field after the per-slot loop.
            if (aType == "F" && eachSmallQKeyValue == 0)
            {
                Lines[] l = sq.lines;
                fst.FreelineUserAnswerSave(l, eachSmallQKeyValue);
                l = null;
            }
            else if (aType == "G" && eachSmallQKeyValue == 0)
            {
                DummyDropAnswers[] dummy = sq.dummy_drop_answers;
                dst.DummyDragDropUserAnswerSave(dummy);
                dummy = null;
            }
        }
    }

    /// <summary>
    /// Builds question_writing_image with one entry per question position. For each question whose
    /// stroke dictionary in Manager.QuestionWritingUserPoints is non-empty, it also rebuilds
    /// question_writing_lines; that dictionary is looked up by save.data slot.
    /// </summary>
    public void SetQuestionWritingSaveData()
    {
        // 問題全て分の値格納用配列を作る
        save.question_writing_image = new QuestionWritingImages[manager.QuestionCount];
        for (int i = 0; i < manager.QuestionCount; i++)
        {
            int index = manager.SaveIndexes[i];
            SaveQuestions sq = save.data[index];
            if (manager.QuestionWritingUserPoints.ContainsKey(index) && manager.QuestionWritingUserPoints[index].Count != 0)
            {
                // Each stroke key k becomes a Lines with type local and index k, and its points
                // are copied as x/y pairs; keys are read as 0 to Count - 1.
                sq.question_writing_lines = new Lines[manager.QuestionWritingUserPoints[index].Count];
                Lines[] writingLines = sq.question_writing_lines;
                // 記述キャンバス上に描いた線の座標の保存
                for (int k = 0; k < writingLines.Length; k++)
                {
                    Lines line = new Lines();
                    int question_writing_points_count = manager.QuestionWritingUserPoints[index][k].Count;
                    line.points = new List<Points>();
                    line.type = "local";
                    line.index = k;
                    for (int j = 0; j < question_writing_points_count; j++)
                    {
                        if (manager.QuestionWritingUserPoints[index].ContainsKey(k))
                        {
                            line.points.Add(new Points());
                            line.points[j].x = manager.QuestionWritingUserPoints[index][k][j].x;
                            line.points[j].y = manager.QuestionWritingUserPoints[index][k][j].y;
                        }
                    }
                    writingLines[k] = line;
                }
            }
            // Every question gets an image entry; when Manager holds no image for the slot, the
            // WritingImage stays empty, and question_id ties the entry to its question.
            QuestionWritingImages images = new QuestionWritingImages();
            string question_id = save.data[index].question_id;
            WritingImage image = new WritingImage();
            if (manager.QuestionWritingUserImages.ContainsKey(index))
            {
                image.binary = manager.QuestionWritingUserImages[index].binary;
                image.width = manager.QuestionWritingUserImages[index].width;
                image.height = manager.QuestionWritingUserImages[index].height;
            }
            images.question_id = question_id;
            images.image = image;
            save.question_writing_image[i] = images;
        }
    }

    /// <summary>
    /// Only in app preview, this turns each question's stored question_writing_lines back into a
    /// dictionary of stroke index to Vector2 list and adds it under the question position.
    /// Dictionary.Add throws if that position is already present.
    /// </summary>
    public void LoadQuestionWritingUserPoints()
    {
        if (manager.PreviewAnswerDisplayFlag)
        {
            for (int i = 0; i < manager.QuestionCount; i++)
            {
                int index = manager.SaveIndexes[i];
                Lines[] lArray = save.data[index].question_writing_lines;
                Dictionary<int, List<Vector2>> dic = new Dictionary<int, List<Vector2>>();
                // When question_writing_lines is null, lArray?.Length is null and j < null is
                // false, so the loop is skipped and an empty dictionary is stored.
                for (int j = 0; j < lArray?.Length; j++)
                {
                    Lines l = lArray[j];
                    List<Vector2> list = new List<Vector2>();
                    for (int k = 0; k < l.points.Count; k++)
                    {
                        list.Add(new Vector2(l.points[k].x, l.points[k].y));
                    }
                    dic.Add(j, list);
                }

                manager.QuestionWritingUserPoints.Add(i, dic);
            }
        }
    }

    // 問題ごとの記述問題機能での画像を0枚で初期化しておく
    public void initializeQuestionWritingImage()
    {
        // Refreshes SendSaveData with the emptied image array but does not touch PlayerPrefs.
        save.question_writing_image = new QuestionWritingImages[manager.QuestionCount];
        this.saveJsonStr = JsonUtility.ToJson(this.save, true);
        manager.SendSaveData = this.saveJsonStr;
    }

    // 解答時間を保存する
    public void AnswerTimeSave(string answerTime)
    {
        // Changes the in-memory record only, until the next JsonSave or local file write.
        save.answer_time = answerTime;
    }

    /// <summary>
    /// Copies the current question's judgement results into answer_result with one flat counter,
    /// taking as many slots per field as that field's judgement list holds. On a no-judge question
    /// only essay results are copied. Example: fields A [false] and C [true, false] leave the A
    /// slot at its initial true and set the C slots to true and false.
    /// </summary>
    public void SetUserAnswerResult()
    {
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        int index = manager.SaveIndexes[currentQuestionIndex];
        Questions q = json.questions[currentQuestionIndex];
        SaveQuestions sq = save.data[index];
        int user_answer_count = 0;
        if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
        {
            foreach (KeyValuePair<int, string> aTypes in manager.AnswerTypeList[currentQuestionIndex])
            {
                int eachSmallQKeyValue = aTypes.Key;
                int judgementResultListSize = manager.JudgementResultList[currentQuestionIndex][eachSmallQKeyValue].Count;
                for (int ans_count = 0; ans_count < judgementResultListSize; ans_count++)
                {
                    UserAnswers u = sq.user_answers[user_answer_count];
                    if (sq.no_judge_flag)
                    {
                        if (aTypes.Value == "C")
                        {
                            u.answer_result = manager.JudgementResultList[currentQuestionIndex][eachSmallQKeyValue][ans_count];
                        }

                    }
                    else
                    {
                        u.answer_result = manager.JudgementResultList[currentQuestionIndex][eachSmallQKeyValue][ans_count];
                    }
                    user_answer_count++;
                }
            }
        }
        sq = null;
    }

    // 問題タイプごとの解答履歴を初期化する
    public void UserAnswerHistoryInithialize()
    {
        // For each question containing a media type, hands that type's slot count to the matching
        // helper to set up its answer history; compound types such as GC count only their media
        // answers. Question types without a media part are skipped.
        for (int i = 0; i < manager.QuestionCount; i++)
        {
            int dndAnsQuotaCount = 0;
            Questions q = json.questions[i];
            int index = manager.SaveIndexes[i];
            SaveQuestions sq = save.data[index];
            if (q.type == "G" || q.type == "GC")
            {
                dndAnsQuotaCount = c.EachTypeAllAnswersCount(q, "G", false, false);
                dst.DNDHistoryInithialize(q, sq, i, dndAnsQuotaCount);
            }
            else if (q.type == "D" || q.type == "DC")
            {
                dndAnsQuotaCount = c.EachTypeAllAnswersCount(q, "D", false, false);
                mst.MarkerHistoryInithialize(q, sq, i, dndAnsQuotaCount);
            }
            else if (q.type == "F" || q.type == "FC")
            {
                dndAnsQuotaCount = c.EachTypeAllAnswersCount(q, "F", false, false);
                fst.FreelineHistoryInithialize(q, sq, i, dndAnsQuotaCount);
            }
            else if (q.type == "E" || q.type == "EC")
            {
                dndAnsQuotaCount = c.EachTypeAllAnswersCount(q, "E", false, false);
                tst.TapHistoryInithialize(q, sq, i, dndAnsQuotaCount);
            }
            else if (q.type == "H")
            {
                dndAnsQuotaCount = c.EachTypeAllAnswersCount(q, "H", false, false);
                cst.CombiHistoryInithialize(q, sq, i, dndAnsQuotaCount);
            }
        }
    }

    // 自己採点ステータス情報をセーブデータから読み込む
    public void UserSelfGradeInithialize()
    {
        // Rebuilds Manager.SelfGradeStatusEachQuestion from the record, grouping the
        // self_grade_status of each question's flat slots by field index under the 1-based
        // question number. Add needs the empty dictionary SaveInit provides, so this runs once per
        // SaveInit.
        foreach (KeyValuePair<int, Dictionary<int, string>> aTypes in manager.AnswerTypeList)
        {
            int currentQuestionIndex = aTypes.Key;
            Questions q = json.questions[currentQuestionIndex];
            int index = manager.SaveIndexes[currentQuestionIndex];
            SaveQuestions sq = save.data[index];
            List<AnswerFields> textAnswerApplicationDetails = json.questions[currentQuestionIndex].answer_fields;
            Dictionary<int, List<bool>> selfGradeDictionary = new Dictionary<int, List<bool>>();

            int user_answer_count = 0;
            if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
            {
                foreach (KeyValuePair<int, string> eachSmallQ in manager.AnswerTypeList[currentQuestionIndex])
                {
                    int eachSmallQKeyValue = eachSmallQ.Key;
                    List<bool> selfGradeList = new List<bool>();
                    AnswerFields a = textAnswerApplicationDetails[eachSmallQKeyValue];
                    int eachTypeAnswersCount = c.EachTypeAnswersCount(a, false, false);
                    for (int each_type_answer_num = 0; each_type_answer_num < eachTypeAnswersCount; each_type_answer_num++)
                    {
                        UserAnswers u = sq.user_answers[user_answer_count];
                        selfGradeList.Add(u.self_grade_status);
                        user_answer_count++;
                    }
                    selfGradeDictionary.Add(eachSmallQKeyValue, selfGradeList);
                }
            }
            // 問題番号のカウントにしたいので、プラス1する
            manager.SelfGradeStatusEachQuestion.Add(currentQuestionIndex + 1, selfGradeDictionary);
        }
    }

    // 現在の問題タイプに応じて解答履歴を保存する
    public void UserAnswerHistorySave()
    {
        // Dispatches on Manager.QuestionType, with a C-combined type treated as its media type,
        // and passes history position 0 and a cap of 10 entries; types without a media part keep
        // no history.
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        int ansIndex = 0;
        int maxAnswerHistorySaveCount = 10;

        if (manager.QuestionType == "G" || manager.QuestionType == "GC")
        {
            dst.UserDragDropAnswerHistorySave(currentQuestionIndex, ansIndex, maxAnswerHistorySaveCount);
        }
        else if (manager.QuestionType == "D" || manager.QuestionType == "DC")
        {
            mst.UserMarkerAnswerHistorySave(currentQuestionIndex, ansIndex, maxAnswerHistorySaveCount);
        }
        else if (manager.QuestionType == "F" || manager.QuestionType == "FC")
        {
            fst.UserFreelineAnswerHistorySave(currentQuestionIndex, ansIndex, maxAnswerHistorySaveCount);
        }
        else if (manager.QuestionType == "E" || manager.QuestionType == "EC")
        {
            tst.UserTapAnswerHistorySave(currentQuestionIndex, ansIndex, maxAnswerHistorySaveCount);
        }
        else if (manager.QuestionType == "H")
        {
            cst.UserConnectAnswerHistorySave(currentQuestionIndex, ansIndex, maxAnswerHistorySaveCount);
        }
    }

    // 現在の問題タイプに応じて解答履歴を読み込む
    public void UserAnswerHistoryLoad()
    {
        // Skipped in app preview; otherwise dispatches the same way as UserAnswerHistorySave.
        // EachTypeUserAnswerLoad also calls it for tap and drag-and-drop fields.
        if (!manager.PreviewAnswerDisplayFlag)
        {
            int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
            if (manager.QuestionType == "G" || manager.QuestionType == "GC")
            {
                dst.UserDragDropHistoryLoad(currentQuestionIndex);
            }
            else if (manager.QuestionType == "D" || manager.QuestionType == "DC")
            {
                mst.UserMarkerHistoryLoad(currentQuestionIndex);
            }
            else if (manager.QuestionType == "F" || manager.QuestionType == "FC")
            {
                fst.UserFreelineHistoryLoad(currentQuestionIndex);
            }
            else if (manager.QuestionType == "E" || manager.QuestionType == "EC")
            {
                tst.UserTapHistoryLoad(currentQuestionIndex);
            }
            else if (manager.QuestionType == "H")
            {
                cst.UserConnectLineHistoryLoad(currentQuestionIndex);
            }
        }
    }

    // 現在表示されている問題の形式で、解答欄の数を返す。
    public int AnswerLengthCount(int questionType)
    {
        // Returns Manager.DragDropAnswerCount when questionType is 5 and 0 for any other value.
        int ansCount = 0;
        if (questionType == 5)
        {
            ansCount = manager.DragDropAnswerCount;
        }
        return ansCount;
    }

    // セーブデータにおける、判定状態や現在の問題番号を更新するメソッド
    public void SetCurrentQuestionSaveData()
    {
        // Stores the judged state and the 1-based current question, so CommonQuestionLoad can
        // resume at that question later.
        save.judge_status = manager.JudgeStatus;
        save.last_question_number = manager.CurrentQuestionIndex;
        save.question_bundle_id = manager.QuestionBundleId;
    }

    // 指定した問題のレビューフラグの値をセーブデータに反映する
    public void SetFlagValueSaveData(int currentQuestionIndex)
    {
        // Copies Manager's flag for the 0-based question into that question's save slot.
        int index = manager.SaveIndexes[currentQuestionIndex];
        save.data[index].review_flag = manager.ReviewFlagValues[currentQuestionIndex];
    }

    /// <summary>
    /// Stamps created_at with the device's local time in the pattern yyyy/MM/dd HH時mm分ss秒.
    /// </summary>
    public void SetCreatedAtSaveData()
    {
        for (int i = 0; i < manager.QuestionCount; i++)
        {
            save.created_at = System.DateTime.Now.ToString("yyyy/MM/dd HH時mm分ss秒");
        }
    }

    // 各問題に紐づいてる使用するペンの色を保存
    public void SelectLineColorSave()
    {
        // The pen colour is kept per question slot, and CurrentLineColorLoad restores it when
        // media answers are loaded.
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        int index = manager.SaveIndexes[currentQuestionIndex];
        save.data[index].select_pencil_color = manager.CurrentLineColor;
    }

    // 現在の問題の正解数を数え、各評価項目のsolvedに入力する
    public void EvalueationAxesPointsCalc()
    {
        // Adds up correct results over every field of the current question and writes the same
        // total into solved on every evaluation axis. Example: on a judged question, an A field
        // with [true, false, true] and a C field with [true] give 3 on each axis.
        int ipSolved = 0;
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        int index = manager.SaveIndexes[currentQuestionIndex];
        if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
        {
            foreach (KeyValuePair<int, string> aTypes in manager.AnswerTypeList[currentQuestionIndex])
            {
                int eachSmallQKeyValue = aTypes.Key;
                string aType = aTypes.Value;
                ipSolved += EachSmallQuestionTypeResultCorrectCount(aType, currentQuestionIndex, eachSmallQKeyValue);
            }
        }

        int evaluation_axes_count = manager.EvaluationAxes[currentQuestionIndex].Length;
        for (int j = 0; j < evaluation_axes_count; j++)
        {
            save.data[index].evaluation_axes_points[j].solved = ipSolved;
        }
    }

    // 小問の解答タイプごとに正解数をカウントする
    private int EachSmallQuestionTypeResultCorrectCount(string aType, int qIdx, int smallQIdx)
    {
        // Counts true judgement results of one field by type. H counts at most 1, from its first
        // result, and only as the first field. C counts every result, even on no-judge questions.
        // D, E and F count only as the first field of a judged question, and A and B on judged
        // questions. G counts as a judged first field and adds true dummy results; any other
        // combination gives 0.
        int ipSolved = 0;
        if (aType == "H" && smallQIdx == 0)
        {
            if (manager.JudgementResultList[qIdx][smallQIdx][0])
            {
                ipSolved++;
            }
        }
        else if (aType == "C")
        {
            for (int i = 0; i < manager.JudgementResultList[qIdx][smallQIdx].Count; i++)
            {
                if (manager.JudgementResultList[qIdx][smallQIdx][i])
                {
                    ipSolved++;
                }
            }
        }
        else if (aType == "D" || aType == "E" || aType == "F")
        {
            if (smallQIdx == 0 && manager.NoJudgeFlags[qIdx] == false)
            {
                for (int i = 0; i < manager.JudgementResultList[qIdx][smallQIdx].Count; i++)
                {
                    if (manager.JudgementResultList[qIdx][smallQIdx][i])
                    {
                        ipSolved++;
                    }
                }
            }
        }
        else if (aType == "A" || aType == "B")
        {
            if (manager.NoJudgeFlags[qIdx] == false)
            {
                for (int i = 0; i < manager.JudgementResultList[qIdx][smallQIdx].Count; i++)
                {
                    if (manager.JudgementResultList[qIdx][smallQIdx][i])
                    {
                        ipSolved++;
                    }
                }
            }
        }
        else if (aType == "G" && smallQIdx == 0 && manager.NoJudgeFlags[qIdx] == false)
        {
            for (int i = 0; i < manager.JudgementResultList[qIdx][smallQIdx].Count; i++)
            {
                if (manager.JudgementResultList[qIdx][smallQIdx][i])
                {
                    ipSolved++;
                }
            }
            // Dummy results may be missing for a question or field, so both keys are checked
            // before indexing.
            if (manager.DummyDropAnswerResultList.ContainsKey(qIdx) && manager.DummyDropAnswerResultList[qIdx].ContainsKey(smallQIdx))
            {
                for (int i = 0; i < manager.DummyDropAnswerResultList[qIdx][smallQIdx].Count; i++)
                {
                    if (manager.DummyDropAnswerResultList[qIdx][smallQIdx][i])
                    {
                        ipSolved++;
                    }
                }
            }
        }
        return ipSolved;
    }

    // 問題タイプ単位の小問数の割り出し
    private int EachSmallQuestionTypeAnswerFieldCount(string aType, int qIdx, int smallQIdx)
    {
        int answerFieldCount = 0;
        if (aType == "H" && smallQIdx == 0)
        {
            answerFieldCount += 1;
        }
        else if (aType == "C")
        {
            answerFieldCount += manager.JudgementResultList[qIdx][smallQIdx].Count;
        }
        else if (aType == "D" || aType == "E" || aType == "F")
        {
            if (smallQIdx == 0 && manager.NoJudgeFlags[qIdx] == false)
            {
                answerFieldCount += manager.JudgementResultList[qIdx][smallQIdx].Count;
            }
        }
        else if (aType == "A" || aType == "B")
        {
            if (manager.NoJudgeFlags[qIdx] == false)
            {
                answerFieldCount += manager.JudgementResultList[qIdx][smallQIdx].Count;
            }
        }
        else if (aType == "G" && smallQIdx == 0 && manager.NoJudgeFlags[qIdx] == false)
        {
            answerFieldCount += manager.JudgementResultList[qIdx][smallQIdx].Count;
            if (manager.DummyDropAnswerResultList.ContainsKey(qIdx) && manager.DummyDropAnswerResultList[qIdx].ContainsKey(smallQIdx))
            {
                answerFieldCount += manager.DummyDropAnswerResultList[qIdx][smallQIdx].Count;
            }
        }
        return answerFieldCount;
    }

    // 現在問題のタップ・フリーライン解答を初期化する
    public void AnswerDataReset()
    {
        // Clears only tap and freeline answers of the current question, and only when that type is
        // its first field; other answer types keep their data.
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        int index = manager.SaveIndexes[currentQuestionIndex];
        List<AnswerFields> textAnswerApplicationDetails = json.questions[currentQuestionIndex].answer_fields;
        SaveQuestions sq = save.data[index];
        int user_answer_count = 0;
        if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
        {
            foreach (KeyValuePair<int, string> aTypes in manager.AnswerTypeList[currentQuestionIndex])
            {
                int eachSmallQKeyValue = aTypes.Key;
                string aType = aTypes.Value;
                AnswerFields a = textAnswerApplicationDetails[eachSmallQKeyValue];
                int eachTypeAnswersCount = c.EachTypeAnswersCount(a, false, false);
                for (int each_type_answer_num = 0; each_type_answer_num < eachTypeAnswersCount; user_answer_count++, each_type_answer_num++)
                {
                    UserAnswers u = sq.user_answers[user_answer_count];
                    switch (aType)
                    {
                        case "E":
                            if (eachSmallQKeyValue == 0)
                            {
                                tst.TapUserAnswerReset(u, each_type_answer_num);
                            }
                            break;
                        case "F":
                            if (eachSmallQKeyValue == 0)
                            {
                                // The whole lines array is replaced with a new one from the
                                // helper, sized to the field's slot count.
                                sq.lines = fst.FreelineAnswerDataReset(eachTypeAnswersCount);
                            }
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// When Manager has no answer file name, the record gets a new GUID as file_name, which
    /// LocalAnswerDataSave uses as the file name. Otherwise the loaded file_name is kept. Compact
    /// JSON is then handed to SendSaveData.
    /// </summary>
    public void SetLocalAnswerDataFileName()
    {
        if (string.IsNullOrEmpty(manager.AnswerDataFileName))
        {
            string LocalAnswerDataFileName = System.Guid.NewGuid().ToString();
            save.file_name = LocalAnswerDataFileName;
        }
        manager.SendSaveData = JsonUtility.ToJson(this.save);
    }

    /// <summary>
    /// Recomputes solved for every question listed in AnswerTypeList, as EvalueationAxesPointsCalc
    /// does for the current one, then hands the compact JSON to SendSaveData.
    /// </summary>
    public void LocalAnswerResultCalc()
    {
        foreach (KeyValuePair<int, Dictionary<int, string>> ans in manager.AnswerTypeList)
        {
            int currentQuestionIndex = ans.Key;
            int ipSolved = 0;
            int index = manager.SaveIndexes[currentQuestionIndex];
            Dictionary<int, string> aTypeList = ans.Value;
            foreach (KeyValuePair<int, string> aSet in aTypeList)
            {
                int smallQIdx = aSet.Key;
                string aType = aSet.Value;
                ipSolved += EachSmallQuestionTypeResultCorrectCount(aType, currentQuestionIndex, smallQIdx);
            }

            int evaluation_axes_count = manager.EvaluationAxes[currentQuestionIndex].Length;
            for (int j = 0; j < evaluation_axes_count; j++)
            {
                save.data[index].evaluation_axes_points[j].solved = ipSolved;
            }
        }

        manager.SendSaveData = JsonUtility.ToJson(this.save);
    }

    public void LocalAnswerDataSave()
    {
        // Writes compact JSON to <folder>/<file_name>.json. The folder must exist, which
        // AnswerFolderDirectoryJudge ensures, and file_name should already be set, normally by
        // SetLocalAnswerDataFileName.
        string localAnswerDataFileName = save.file_name;
        // The false argument overwrites an existing file instead of appending to it.
        StreamWriter sw = new StreamWriter(this.jsonSaveDataFolderPath + "/" + localAnswerDataFileName + ".json", false);
        manager.SendSaveData = JsonUtility.ToJson(this.save);
        sw.Write(manager.SendSaveData);
        sw.Flush();
        sw.Close();
    }

    // 表示モードに応じて解答保存データをロードするメソッド
    public void JsonLoad()
    {
        // Answer mode reads PlayerPrefs and keeps the current record if the key is missing. Review
        // mode reads the file only on the first call and afterwards reparses saveJsonStr, which
        // JsonSave keeps current, so review state round-trips in memory. App preview rereads the
        // file on every call. Each branch that loads replaces save with a new object.
        if (!manager.ReviewDisplayFlag && !manager.PreviewAnswerDisplayFlag)
        {
            if (PlayerPrefs.HasKey("AnswerSaveData"))
            {
                this.saveJsonStr = PlayerPrefs.GetString("AnswerSaveData");
                manager.SendSaveData = this.saveJsonStr;
                // JsonUtility builds a fresh SaveData, so fields absent from the stored JSON take
                // their default values.
                save = JsonUtility.FromJson<SaveData>(this.saveJsonStr);
            }
        }
        else if (manager.ReviewDisplayFlag)
        {
            if (this.onlyOnceCalledLoadProcess)
            {
                // A missing answer file makes the StreamReader constructor throw
                // FileNotFoundException, and the flag then stays true.
                StreamReader sr = new StreamReader(this.jsonSaveDataFolderPath + this.jsonAnswerDataName);
                this.saveJsonStr = sr.ReadToEnd();
                sr.Close();
                onlyOnceCalledLoadProcess = false;
            }
            manager.SendSaveData = this.saveJsonStr;
            save = JsonUtility.FromJson<SaveData>(this.saveJsonStr);
        }
        else
        {
            StreamReader sr = new StreamReader(this.jsonSaveDataFolderPath + this.jsonAnswerDataName);
            this.saveJsonStr = sr.ReadToEnd();
            manager.SendSaveData = this.saveJsonStr;
            sr.Close();
            save = JsonUtility.FromJson<SaveData>(this.saveJsonStr);
        }
    }

    /// <summary>
    /// Loads the record, then restores position and flags, then copies stored results into
    /// JudgementResultList, then rebuilds the current question's answer UI. Answer status and the
    /// over-limit list are recomputed from the loaded data last.
    /// </summary>
    public void AutoLoad()
    {
        JsonLoad();
        CommonQuestionLoad();
        LoadAnswerResult();
        EachTypeUserAnswerLoad();
        UserAnswerStatusJudge();
        SetEssayCharacterLimitOverNumberList();
    }
    // 問題ごとの媒体別のユーザーの解答をセット
    public void EachTypeUserAnswerLoad()
    {
        // Resets Manager's word, select and essay answer dictionaries, then lets each type helper
        // rebuild the current question's answers from the record. Each helper receives the flat
        // slot offset, which is advanced by the field's slot count after that field.
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        int index = manager.SaveIndexes[currentQuestionIndex];
        List<AnswerFields> textAnswerApplicationDetails = json.questions[currentQuestionIndex].answer_fields;
        SaveQuestions sq = save.data[index];
        int user_answer_count = 0;
        if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
        {
            InitNoSkillQuestionUserAnswer();
            foreach (KeyValuePair<int, string> aTypes in manager.AnswerTypeList[currentQuestionIndex])
            {
                int eachSmallQKeyValue = aTypes.Key;
                string aType = aTypes.Value;
                AnswerFields a = textAnswerApplicationDetails[eachSmallQKeyValue];
                int eachTypeAnswersCount = c.EachTypeAnswersCount(a, false, false);
                {
                    switch (aType)
                    {
                        case "A":
                            // Text fields clear the tagged children of the common answer panel
                            // before their helper loads.
                            DestroyCommonAnswerPanelObjects();
                            wst.LoadWordUserAnswer(sq, eachSmallQKeyValue, eachTypeAnswersCount, user_answer_count);
                            break;
                        case "B":
                            DestroyCommonAnswerPanelObjects();
                            sst.LoadSelectUserAnswer(sq, eachSmallQKeyValue, eachTypeAnswersCount, user_answer_count);
                            break;
                        case "C":
                            DestroyCommonAnswerPanelObjects();
                            est.LoadEssayUserAnswer(sq, eachSmallQKeyValue, eachTypeAnswersCount, user_answer_count);
                            break;
                        case "D":
                            if (eachSmallQKeyValue == 0)
                            {
                                // Media types restore the question's pen colour before their
                                // answers are drawn.
                                this.CurrentLineColorLoad(sq);
                                mst.LoadMarkerUserAnswer(sq, eachSmallQKeyValue, eachTypeAnswersCount, user_answer_count);
                            }
                            break;
                        case "E":
                            if (eachSmallQKeyValue == 0)
                            {
                                this.CurrentLineColorLoad(sq);
                                tst.LoadTapUserAnswer(sq, eachSmallQKeyValue, eachTypeAnswersCount, user_answer_count);
                                UserAnswerHistoryLoad();
                            }
                            break;
                        case "F":
                            if (eachSmallQKeyValue == 0)
                            {
                                this.CurrentLineColorLoad(sq);
                                Lines[] l = sq.lines;
                                fst.LoadFreelineUserAnswer(l, eachSmallQKeyValue);
                            }
                            break;
                        case "G":
                            if (eachSmallQKeyValue == 0)
                            {
                                dst.LoadDragDropUserAnswer(sq, eachSmallQKeyValue, eachTypeAnswersCount, user_answer_count);
                                DummyDropAnswers[] dummy = sq.dummy_drop_answers;
                                dst.LoadDummyDragDropUserAnswer(dummy);
                                UserAnswerHistoryLoad();
                            }
                            break;
                        case "H":
                            if (eachSmallQKeyValue == 0)
                            {
                                this.CurrentLineColorLoad(sq);
                                cst.LoadConnectLineUserAnswer(sq, eachSmallQKeyValue, eachTypeAnswersCount, user_answer_count);
                            }
                            break;
                    }
                }
                user_answer_count += eachTypeAnswersCount;
            }
        }
    }
    private void InitNoSkillQuestionUserAnswer()
    {
        // New dictionaries drop any text answers left from the previously shown question.
        manager.WordUserAnswers = new Dictionary<int, string[]>();
        manager.EachUserSelectedAnswers = new Dictionary<int, List<List<string>>>();
        manager.EssayUserAnswers = new Dictionary<int, string[]>();
    }

    // 現在表示中の問題の問題番号などをセーブデータから取得する。
    public void CommonQuestionLoad()
    {
        // Position is restored from the record only when Manager has no answer file name. The
        // judged state and every question's review flag are restored in all cases, so
        // ReviewFlagValues must already hold QuestionCount entries.
        if(string.IsNullOrEmpty(manager.AnswerDataFileName))
        {
            manager.CurrentQuestionIndex = save.last_question_number;
            manager.QuestionMenuScrollBtnCount = save.last_question_number;
        }

        manager.JudgeStatus = save.judge_status;
        for (int i = 0; i < manager.QuestionCount; i++)
        {
            var index = manager.SaveIndexes[i];
            manager.ReviewFlagValues[i] = save.data[index].review_flag;
        }
    }

    // 問題ごとの現在の色情報を取得する
    public void CurrentLineColorLoad(SaveQuestions sq)
    {
        manager.CurrentLineColor = sq.select_pencil_color;
    }

    // 各大問に対するユーザーの小問の判定結果を読みこむ
    public void LoadAnswerResult()
    {
        // Copies each stored answer_result back into Manager.JudgementResultList, which must
        // already be sized for every field and slot. Text fields (A, B, C) write to their own
        // field index, while media fields always write to field 0; UserAnswerStatus is restored
        // per question as well.
        foreach (KeyValuePair<int, Dictionary<int, string>> aTypes in manager.AnswerTypeList)
        {
            int currentQuestionIndex = aTypes.Key;
            int user_answer_count = 0;
            int index = manager.SaveIndexes[currentQuestionIndex];
            Questions q = json.questions[currentQuestionIndex];
            SaveQuestions sq = save.data[index];
            manager.UserAnswerStatus[currentQuestionIndex] = sq.user_answer_status;
            foreach (KeyValuePair<int, string> eachSmallQ in aTypes.Value)
            {
                int eachSmallQKeyValue = eachSmallQ.Key;
                AnswerFields a = q.answer_fields[eachSmallQKeyValue];
                int eachTypeAnswersCount = c.EachTypeAnswersCount(a, false, false);
                for (int each_type_answer_num = 0; each_type_answer_num < eachTypeAnswersCount; each_type_answer_num++)
                {
                    UserAnswers u = sq.user_answers[user_answer_count];
                    if (a.type == "A" || a.type == "B" || a.type == "C")
                    {
                        manager.JudgementResultList[currentQuestionIndex][eachSmallQKeyValue][each_type_answer_num] = u.answer_result;
                    }
                    else if (a.type == "D" || a.type == "E" || a.type == "F" || a.type == "G" || a.type == "H")
                    {
                        manager.JudgementResultList[currentQuestionIndex][0][each_type_answer_num] = u.answer_result;
                    }
                    user_answer_count++;
                }
            }
        }
    }

    public void DestroyCommonAnswerPanelObjects()
    {
        // Only children with the listed tags are removed. Unity's Destroy takes effect after the
        // current update loop, so childCount and child indexes stay stable while this loop runs.
        for (int i = 0; i < commonParentObject.transform.childCount; i++)
        {
            Transform child = commonParentObject.transform.GetChild(i);
            if (child.tag == "BranchQuestionName" || child.tag == "PreviousGroupDescription" || child.tag == "SelectAnswerField" || child.tag == "SelectMargin" || child.tag == "WordAnswerField" || child.tag == "WordModelAnswer" || child.tag == "WordMargin" || child.tag == "EssayCharacterLengthText" || child.tag == "EssayAnswerField" || child.tag == "EssayModelAnswer" || child.tag == "EssayMargin" || child.tag == "PrevGroupDescMargin")
            {
                Destroy(child.gameObject);
                child = null;
            }
        }
    }

    // 記述解答欄で文字数制限を超えている問題の番号をリストに登録・解除する
    public void SetEssayCharacterLimitOverNumberList()
    {
        // Rechecks every question with an essay part against its character limits and keeps
        // EssayCharacterLimitOverNumberList in step. That list holds 0-based question indexes,
        // unlike the 1-based UnscoredProblemNumberList.
        for (int i = 0; i < manager.QuestionCount; i++)
        {
            Questions q = json.questions[i];
            string questionType = q.type;
            if (questionType == "C" || questionType == "AC" || questionType == "DC" || questionType == "BC" || questionType == "DC" || questionType == "GC" || questionType == "EC" || questionType == "FC" || questionType == "GC")
            {
                int index = manager.SaveIndexes[i];
                int branchQuestionCount = 0;
                int eachTypeAllAnswersCount = 0;
                // In combined types the essay slots follow the base-type slots. Removing C gives
                // the base type: its field count offsets the field index and its slot count
                // offsets the slot index, with one slot per essay field. Example: AC with 2 A
                // fields, 3 A slots and 5 slots in total gives essay_length 2, pairing slots 3 and
                // 4 with fields 2 and 3.
                if (questionType != "C")
                {
                    string type = questionType.Replace("C", "");
                    branchQuestionCount = c.EachTypeBranchQuestionCount(q, type, false);
                    eachTypeAllAnswersCount = c.EachTypeAllAnswersCount(q, type, false, false);
                }

                // For a plain C question both offsets are 0 and every slot is an essay.
                int essay_length = save.data[index].user_answers.Length - eachTypeAllAnswersCount;
                int isEssayPartNotOverCharacterLimitCount = 0;
                for (int k = 0; k < essay_length; k++)
                {
                    AnswerFields textAnswerApplicationDetails = q.answer_fields[k + branchQuestionCount];
                    UserAnswers u = save.data[index].user_answers[k + eachTypeAllAnswersCount];
                    // Fields recognised as math formulas skip the length check; any other essay
                    // longer than max_char_count puts the question on the list.
                    if (textAnswerApplicationDetails.character_recognition_type != "math_formula" && u.essay_user_answer.Length > textAnswerApplicationDetails.max_char_count)
                    {
                        isEssayPartNotOverCharacterLimitCount++;
                    }
                }
                if (isEssayPartNotOverCharacterLimitCount == 0)
                {
                    if (manager.EssayCharacterLimitOverNumberList.Contains(i))
                    {
                        manager.EssayCharacterLimitOverNumberList.Remove(i);
                    }
                }
                else
                {
                    if (!manager.EssayCharacterLimitOverNumberList.Contains(i))
                    {
                        manager.EssayCharacterLimitOverNumberList.Add(i);
                    }
                }
            }
        }
    }

    void OnDestroy()
    {
        // Releases the references this component holds once Unity destroys it.
        this.commonParentObject = null;
        this.jsonText = null;
        this.json = null;
        manager = null;
        c = null;
        this.save = null;
        this.setSelectUserAnswers = null;
        this.setWordUserAnswers = null;
        this.setEssayUserAnswers = null;
        this.judgeResult = null;
        this.saveJsonStr = null;
        this.loadJsonStr = null;
        this.jsonSaveDataFolderPath = null;
        this.jsonSaveDataName = null;
        this.jsonAnswerDataPath = null;
        this.jsonAnswerDataName = null;
        sst = null;
        wst = null;
        est = null;
        mst = null;
        tst = null;
        fst = null;
        dst = null;
        cst = null;
    }
}
