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
}
