using System;
using System.Collections.Generic;
using System.IO;
using Jaltalia;
using Jaltalia.Model;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The saved answers, best scores and homework of the app, read and written through its own files.
public class DataTests : IDisposable
{
    // HomeworkJson and its siblings keep the folder they first saw in a static field, so these tests use the one folder
    // of the host's jobs too, emptied before each test.
    static readonly string Dir = HostJob.AppFolder;

    public DataTests()
    {
        EngineRuntime.Reset();
        if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        Application.persistentDataPath = Dir;
        PlayerPrefs.DeleteKey("AnswerSaveData"); // the only key these tests set; kept in memory while the folder stays the same
    }

    public void Dispose()
    {
        EngineRuntime.Reset();
        EngineRuntime.SceneBuilder = null;
        Directory.Delete(Dir, true);
    }

    static AnswerFields Field(string type, string judge = "auto", int columns = 0, params int[][] areas)
    {
        var f = new AnswerFields { type = type, judge_type = judge, answer_column_count = columns, areas = new List<Areas>() };
        foreach (var a in areas) f.areas.Add(new Areas { panel_indexes = new List<int>(a) });
        return f;
    }

    static Questions Question(string id, int version, params AnswerFields[] fields) =>
        new Questions { id = id, version = version, answer_fields = new List<AnswerFields>(fields) };

    static SaveQuestions Saved(string id, int version, bool[] results, params int[][] dummyDrops)
    {
        var q = new SaveQuestions { question_id = id, question_version = version, user_answers = new UserAnswers[results.Length] };
        for (int i = 0; i < results.Length; i++) q.user_answers[i] = new UserAnswers { answer_result = results[i] };
        q.dummy_drop_answers = new DummyDropAnswers[dummyDrops.Length];
        for (int i = 0; i < dummyDrops.Length; i++) q.dummy_drop_answers[i] = new DummyDropAnswers { answer_drop_indexes = new List<int>(dummyDrops[i]) };
        q.evaluation_axes_points = new[] { new EvaluationAxesPoints { type = 1, quota = results.Length + dummyDrops.Length, solved = 1 } };
        return q;
    }

    static SaveData Session(string bundle, string created, params SaveQuestions[] data) => new SaveData
    {
        workbook_id = "w1", block_id = "b1", chapter_id = "c1", section_id = "s1", term_id = "t1",
        term_name = "Term", question_bundle_id = bundle, file_name = "f-" + bundle, created_at = created,
        answer_time = "01:02", judge_status = true, last_question_number = 2, data = new List<SaveQuestions>(data),
    };

    // The WelcomeScene object "WorkbooksManager": its Awake loads the workbooks, bookmarks,
    // sheets and, through LoadResults, the saved answers; the rest of it builds the bookshelf of
    // the scene, which is not here, and the engine logs that failure as Unity does.
    static WorkbooksManager WakeWorkbooksManager()
    {
        var go = new GameObject("WorkbooksManager");
        go.AddComponent<LoadMasterDataFromJson>();
        go.AddComponent<LoadAndSaveSheets>();
        go.AddComponent<LoadAndSaveBookMarks>();
        go.AddComponent<LoadResults>();
        return go.AddComponent<WorkbooksManager>();
    }

    [Fact]
    public void QuestionResultCalc_counts_a_term_from_its_saved_best_score()
    {
        // Term 1: A with two inputs, B, G with two real areas and one dummy area = 6 judged slots;
        // an unjudged C adds none. Term 2 has no best score.
        var q1 = Question("q1", 1, Field("A", columns: 2), Field("C", "none"));
        var q2 = Question("q2", 2, Field("B"));
        var q3 = Question("q3", 1, Field("G", areas: new[] { new[] { 0 }, new[] { 1 }, new int[0] }));
        var t1 = new Term { term_id = "t1", question_bundle_id = "qb1", questions = new List<Questions> { q1, q2, q3 } };
        var t2 = new Term { term_id = "t2", question_bundle_id = "qb2", questions = new List<Questions> { Question("q4", 1, Field("B")) } };
        var chapter = new Chapter { sections = new List<Section> { new Section { terms = new List<Term> { t1, t2 } } } };

        // The best score as GradeResultButton writes it: the SaveData JSON under BestScore/.
        // q1: 1 of 2 right (the unjudged C answer does not count); q2 was answered in version 1,
        // so its right answer is stale; q3: both areas right and the dummy area left empty.
        Directory.CreateDirectory(JaltaliaPath.BestScorePath());
        var best = Session("qb1", "2024/01/02 10時00分00秒",
            Saved("q1", 1, new[] { true, false, true }), Saved("q2", 1, new[] { true }), Saved("q3", 1, new[] { true, true }, new int[0]));
        File.WriteAllText(JaltaliaPath.BestScorePath() + "qb1.json", JsonUtility.ToJson(best));
        // A saved session of the term, in Study/{bundle}/{file}.json.
        Directory.CreateDirectory(JaltaliaPath.StudyLogPath() + "qb1");
        File.WriteAllText(JaltaliaPath.StudyLogPath() + "qb1/f-qb1.json", JsonUtility.ToJson(best));

        var manager = WakeWorkbooksManager();
        var calc = new GameObject("QuestionResultCalc").AddComponent<QuestionResultCalc>();

        Assert.Equal("f-qb1", manager.FindLatestScoreDataTieQuestionBundleId("qb1").file_name);

        var r1 = calc.LoadBestScoresPerSectionAndTerm(null, null, chapter, chapter.sections[0], t1);
        Assert.Equal((1 + 0 + 3, 6, 6), (r1.result, r1.max, r1.sumAnswerFieldsCnt));

        var r2 = calc.LoadBestScoresPerSectionAndTerm(null, null, chapter, chapter.sections[0], t2);
        Assert.Equal((0, 0, 1), (r2.result, r2.max, r2.sumAnswerFieldsCnt));

        var rc = calc.LoadBestScoresPerBlockAndChapter(null, null, chapter);
        Assert.Equal((4, 6, 7), (rc.result, rc.max, rc.sumAnswerFieldsCnt));
    }

    [Fact]
    public void HomeworkRepository_finds_and_updates_homework_in_its_files()
    {
        // As Login.OnHomeworksSuccess stores the server's list.
        var repo = new HomeworkRepository();
        repo.Clear();
        repo.SaveAll(new List<Homework>
        {
            new Homework { homework_id = "h1", question_bundle_id = "qb1", title = "One" },
            new Homework { homework_id = "h2", question_bundle_id = "qb2", title = "Two" },
        });
        repo.ClearSubmittedAllNumber();
        repo.SaveSubmittedAllNumber(3);

        // As GradeResultButton.SaveLocalHomeworkProcess marks a graded bundle, with a new repository.
        var after = new HomeworkRepository();
        Assert.Null(after.Find("qb9"));
        var homework = after.Find("qb1");
        Assert.Equal(("h1", false, 3), (homework.homework_id, homework.submitted, after.LoadSubmittedAllNumber()));
        after.UpdateSubmittedAllNumber(after.LoadSubmittedAllNumber() + 1);
        homework.submitted = true;
        after.Update(homework);

        var reread = new HomeworkRepository();
        Assert.True(reread.Find("qb1").submitted);
        Assert.False(reread.Find("qb2").submitted);
        Assert.Equal(4, reread.LoadSubmittedAllNumber());
        Assert.Equal(2, Directory.GetFiles(JaltaliaPath.HomeworkPath(), "*.json").Length);
        Assert.Contains("\"submitted\":true", File.ReadAllText(JaltaliaPath.HomeworkPath() + "h1.json"));

        // A new list from the server replaces the old one.
        reread.Clear();
        reread.SaveAll(new List<Homework> { new Homework { homework_id = "h3", question_bundle_id = "qb3" } });
        Assert.Null(new HomeworkRepository().Find("qb1"));
        Assert.Equal("h3", new HomeworkRepository().Find("qb3").homework_id);
    }

    [Fact]
    public void SaveData_ResultData_and_Answer_read_the_same_document()
    {
        var save = Session("qb1", "2024/01/02 10時00分00秒", Saved("q1", 3, new[] { true, false }, new[] { 2 }));
        save.data[0].review_flag = true;
        save.data[0].select_pencil_color = 2;
        save.data[0].lines = new[] { new Lines { index = 1, type = "local", points = new List<Points> { new Points { x = 1.5f, y = -2f } } } };
        string json = JsonUtility.ToJson(save);

        var result = JsonUtility.FromJson<ResultData>(json);
        Assert.Equal(("w1", "b1", "c1", "s1", "t1"), (result.workbook_id, result.block_id, result.chapter_id, result.section_id, result.term_id));
        Assert.Equal(("qb1", "f-qb1", "2024/01/02 10時00分00秒", "01:02"), (result.question_bundle_id, result.file_name, result.created_at, result.answer_time));
        var r = Assert.Single(result.data);
        Assert.Equal(("q1", 3), (r.question_id, r.question_version));
        Assert.Equal(new[] { true, false }, r.user_answers.ConvertAll(a => a.answer_result));
        Assert.Equal(new List<int> { 2 }, Assert.Single(r.dummy_drop_answers).answer_drop_indexes);
        Assert.Equal((3, 1), (r.evaluation_axes_points[0].quota, r.evaluation_axes_points[0].solved));

        // The body sent to the server keeps what the readers of the returned answers need; the
        // pen colour stays on the device.
        var answer = JsonUtility.FromJson<Answer>(json);
        answer.created_at = "2024-01-02T01:00:00Z";
        var back = JsonUtility.FromJson<SaveData>(JsonUtility.ToJson(answer));
        Assert.Equal(("qb1", "f-qb1", "Term", "2024-01-02T01:00:00Z", true, 2), (back.question_bundle_id, back.file_name, back.term_name, back.created_at, back.judge_status, back.last_question_number));
        var q = Assert.Single(back.data);
        Assert.Equal(("q1", true, 0), (q.question_id, q.review_flag, q.select_pencil_color));
        Assert.Equal((1, "local", -2f), (q.lines[0].index, q.lines[0].type, q.lines[0].points[0].y));
    }

    [Fact]
    public void LoadQuestionSceneWithResult_hands_the_term_to_StudyScene()
    {
        Directory.CreateDirectory(JaltaliaPath.ListPath());
        Directory.CreateDirectory(Dir + "/Groups");
        string q(string id, string image) => "{\"id\":\"" + id + "\",\"type\":\"A\",\"image\":\"" + image + "\",\"footer_images\":[],\"answer_fields\":[{\"type\":\"A\"}]}";
        File.WriteAllText(JaltaliaPath.ListPath() + "w1.json", "{\"workbook_id\":\"w1\",\"workbook_name\":\"WB\",\"blocks\":[{\"block_id\":\"b1\",\"chapters\":[{\"chapter_id\":\"c1\",\"sections\":[{\"section_id\":\"s1\",\"terms\":["
            + "{\"term_id\":\"t1\",\"term_name\":\"T1\",\"question_bundle_id\":\"qb1\",\"details\":{\"related_page\":\"p3\"},\"questions\":[" + q("q1", "") + "]},"
            + "{\"term_id\":\"t2\",\"question_bundle_id\":\"qb2\",\"questions\":[" + q("q2", "missing") + "]}]}]}]}]}");
        PlayerPrefs.SetString("AnswerSaveData", "{\"question_bundle_id\":\"qb9\"}");
        var manager = WakeWorkbooksManager();
        var data = new GameObject("StudySceneDataObject").AddComponent<StudySceneData>();
        var loaded = new List<string>();
        EngineRuntime.SceneBuilder = loaded.Add;
        void Press(string term, string file, string save)
        {
            new GameObject("BlocksList").AddComponent<BlocksList>();
            new GameObject("Blank").transform.SetParent(new GameObject("DetailCanvas").transform);
            manager.CurrentWorkBookId = "w1"; manager.CurrentBlockId = "b1"; manager.CurrentChapterId = "c1"; manager.CurrentSectionId = "s1"; manager.CurrentTermId = term;
            var go = new GameObject("Button");
            go.AddComponent<Button>();
            var l = go.AddComponent<LoadQuestionSceneWithResult>();
            (l.file_name, l.save_data) = (file, save);
            go.GetComponent<Button>().onClick.Invoke();
        }

        // A history row opens its saved result; the answer in progress elsewhere is kept.
        Press("t1", "f1", "{\"file_name\":\"f1\"}");
        Assert.Equal(("w1", "WB", "T1", "qb1", "p3", "f1"), (data.workbook_id, data.workbook_name, data.term_name, data.question_bundle_id, data.detail.related_page, data.file_name));
        Assert.Equal("q1", Assert.Single(data.questions).id);
        Assert.True(PlayerPrefs.HasKey("AnswerSaveData"));
        EngineRuntime.RunFor(0.5f);
        Assert.Equal(new[] { "StudyScene" }, loaded);

        // The start button of a term whose image is not downloaded goes through LoadingScene and
        // drops the answer in progress of another bundle.
        loaded.Clear();
        Press("t2", null, null);
        Assert.Equal(("qb2", null, null), (data.question_bundle_id, data.file_name, data.save_data));
        Assert.False(PlayerPrefs.HasKey("AnswerSaveData"));
        EngineRuntime.Step();
        Assert.Equal(new[] { "LoadingScene" }, loaded);
        Assert.True(ImageDownload.isLoadingScene);
        ImageDownload.isLoadingScene = false;
    }
}
