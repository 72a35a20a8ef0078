/*
 * Builds per-field lookup tables on the shared Manager for selection-type ("B") answer fields.
 * InitSelectValue replaces the five dictionaries with empty ones, and SetSelectData then fills
 * them under the field's index with choice counts, choice limits, choice labels and model answers
 * resolved from pattern indices to label texts. InitSelectValue must run first, and each index can
 * be filled only once per initialization because the dictionaries use Add.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectSetting : MonoBehaviour
{
    Manager manager;
    Controller c;

    void Awake ()
    {
        manager = GameObject.FindObjectOfType<Manager>();
        c = GameObject.FindObjectOfType<Controller>();
    }

    public void InitSelectValue ()
    {
        manager.PatternLength = new Dictionary<int, List<int>> ();
        manager.EachSelectedLimit = new Dictionary<int, int []> ();
        manager.EachSelectedLabelCount = new Dictionary<int, int []> ();
        manager.EachSelectedModelAnswers = new Dictionary<int, List<List<List<string>>>> ();
        manager.EachSelectedLabels = new Dictionary<int, List<string[]>> ();
    }

    public void SetSelectData(AnswerFields a, int aIdx)
    {
        List<int> answerPatternLength = new List<int>();
        // The slot count comes from Manager, and every slot receives identical data copied from
        // this one answer field.
        int xCounts = manager.SelectedAnswerLength[aIdx];
        int[] eachSelectedLimit = new int[xCounts];
        int[] eachSelectedLabelCount = new int[xCounts];
        List<List<List<string>>> eachSelectedModelAnswers = new List<List<List<string>>> ();
        List<string[]> eachSelectedLabels = new List<string[]> ();

        if (a.type == "B")
        {
            for (int b = 0; b < xCounts; b++)
            {
                eachSelectedLabelCount[b] = a.answers.Count;
                eachSelectedLimit[b] = a.max_choice_count;
                List<List<string>> eachSelectedModelAnswer = new List<List<string>> ();
                // With judge_type "none" each slot gets an empty model-answer list, but the
                // pattern count is still recorded below.
                if (a.judge_type != "none")
                {
                    for (int c = 0; c < a.answer_patterns.Count; c++)
                    {
                        AnswerPatterns aList = a.answer_patterns[c];
                        List<string> eachSelectedModelAnswerContent = new List<string> ();
                        for (int d = 0; d < aList.list.Count; d++)
                        {
                            int value = aList.list[d].value;
                            // Pattern values are indices into answers, and out-of-range ones are
                            // dropped: with answers A, B, C the values 0, 2, 5 yield A and C.
                            if (value < a.answers.Count)
                            {
                                eachSelectedModelAnswerContent.Add(a.answers[value].value);
                            }
                        }
                        eachSelectedModelAnswer.Add(eachSelectedModelAnswerContent);
                    }
                }
                eachSelectedModelAnswers.Add(eachSelectedModelAnswer);
                answerPatternLength.Add(a.answer_patterns.Count);

                string[] eachAnswerSelectionLabel = new string[eachSelectedLabelCount[b]];
                for (int e = 0; e < eachSelectedLabelCount[b]; e++)
                {
                    eachAnswerSelectionLabel[e] = a.answers[e].value;
                }
                eachSelectedLabels.Add(eachAnswerSelectionLabel);
            }

            // Add throws if aIdx is already present. Fields of any other type add nothing.
            manager.PatternLength.Add(aIdx, answerPatternLength);
            manager.EachSelectedLimit.Add(aIdx, eachSelectedLimit);
            manager.EachSelectedLabelCount.Add(aIdx, eachSelectedLabelCount);
            manager.EachSelectedModelAnswers.Add(aIdx, eachSelectedModelAnswers);
            manager.EachSelectedLabels.Add(aIdx, eachSelectedLabels);
        }
    }

    void OnDestroy()
    {
        manager = null;
        c = null;
    }
}
