using UnityEngine;
using Jaltalia.Model;

/// <summary>
/// Best-score progress of a part of the contents, from the best-score data that LoadResults
/// loaded (BestScoreDataSO through WorkbooksManager.FindBestScoreData).
/// </summary>
public class QuestionResultCalc : MonoBehaviour
{
    /// <summary>
    /// result: correct answers in the best score. max: the answer fields of the terms that have a
    /// best score (0 when none has). sumAnswerFieldsCnt: the answer fields of all the terms.
    /// </summary>
    public class Result
    {
        public int result;
        public int max;
        public int sumAnswerFieldsCnt;
    }

    /// <summary>
    /// Sums every term of the chapter.
    /// </summary>
    public Result LoadBestScoresPerBlockAndChapter(Workbook workbook, Block block, Chapter chapter)
    {
        Result sum = new Result();
        foreach (Section section in chapter.sections)
        {
            foreach (Term term in section.terms)
            {
                Result r = LoadBestScoresPerSectionAndTerm(workbook, block, chapter, section, term);
                sum.result += r.result;
                sum.max += r.max;
                sum.sumAnswerFieldsCnt += r.sumAnswerFieldsCnt;
            }
        }
        return sum;
    }

    /// <summary>
    /// One term. Saved results of a question whose version has changed since are not counted as
    /// correct.
    /// </summary>
    public Result LoadBestScoresPerSectionAndTerm(Workbook workbook, Block block, Chapter chapter, Section section, Term term)
    {
        WorkbooksManager manager = FindObjectOfType<WorkbooksManager>();
        Result r = new Result();
        r.sumAnswerFieldsCnt = manager.SumQuestionAnswersCount(term.questions);

        ResultData best = manager.FindBestScoreData(term.question_bundle_id);
        if (best == null || best.data == null)
        {
            return r;
        }

        r.max = r.sumAnswerFieldsCnt;
        foreach (ResultData.Result saved in best.data)
        {
            int qIdx = term.questions.FindIndex(q => q.id == saved.question_id);
            if (qIdx >= 0 && term.questions[qIdx].version == saved.question_version)
            {
                r.result += manager.CorrectCalcEachSmallQuestion(saved, term.questions[qIdx], qIdx);
            }
        }
        return r;
    }
}
