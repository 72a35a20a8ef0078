/*
 * Shows the marked answer for question types D and DC once judging is done, by layering rich-text
 * tags onto the manager's marker text. OnEnable fetches scene objects, fills the caption and
 * legend, and resets a once-only flag, after which Update calls SetText a single time. SetText
 * adds model answers as bold colored spans, then other answers as colored spans, then the user's
 * marks as highlights, shifting each later set of positions past tags already inserted. It also
 * hides the footer's pencil tools.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class MarkerAnswerPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject pencilFooter;
    private Controller controller;
    private Manager manager;
    private TMP_InputField answerField;

    /// <summary>
    /// The color tags carry the placeholder #123456, which AddBoldColorTag and AddColorTag replace
    /// with each entry's own color right after inserting it.
    /// </summary>
    const string TEXT_BOLD_START_TAG = "<b>";
    const string TEXT_BOLD_END_TAG = "</b>";
    const string TEXT_COLOR_START_TAG = "<color=#123456>";
    const string TEXT_COLOR_END_TAG = "</color>";
    const string MARK_START_TAG = "<mark=#FF1DCEaa>";
    const string MARK_END_TAG = "</mark>";

    /// <summary>
    /// Guards Update so the answer renders once per enable; OnEnable resets it, so a re-enabled
    /// panel renders again.
    /// </summary>
    private bool isOnceCalled;

    private void OnEnable()
    {
        manager = FindObjectOfType<Manager>();
        controller = FindObjectOfType<Controller>();
        answerField = transform.Find("MarkerAnswerField").GetComponent<TMP_InputField>();
        transform.Find("Panel/Text").GetComponent<Text>().text = Jaltalia.SentenceController.sentence.DisplayAnswerText;
        TMP_Text markerText = transform.Find("MarkerAnswerStandard/Text (TMP)").GetComponent<TMP_Text>();
        markerText.text = CustomMarkerTextAndFontSize()["text"];
        markerText.fontSize = int.Parse(CustomMarkerTextAndFontSize()["font_size"]);
        isOnceCalled = false;
    }

    private void Update()
    {
        // Waits until the manager reports judging is done; other question types never render and
        // keep being checked each frame.
        if (!isOnceCalled && manager.JudgeStatus)
        {
            if (manager.QuestionType == "D" || manager.QuestionType == "DC")
            {
                SetText();
                setFooter();
                isOnceCalled = true;
            }
        }
    }

    private void SetText()
    {
        MarkerController markerController = FindObjectOfType<MarkerController>();
        string tempAnswerString = string.Copy(manager.MarkerText);
        List<QuestionMarkerModelAnswerText> modelAnswerTexts = new List<QuestionMarkerModelAnswerText>(manager.MarkerModelAnswerTexts);
        List<QuestionMarkerOtherAnswerText> otherAnswerTexts = new List<QuestionMarkerOtherAnswerText>(manager.MarkerOtherAnswerTexts);

        // Model answer positions are applied to the marker text as they are; the other two sets
        // use the same raw positions and must be shifted past the tags already inserted before
        // use.
        tempAnswerString = AddBoldColorTag(tempAnswerString, modelAnswerTexts);

        otherAnswerTexts = OffSetOtherAnswerText(tempAnswerString, otherAnswerTexts);
        tempAnswerString = AddColorTag(tempAnswerString, otherAnswerTexts);

        //ユーザーインプットをテキストに変換
        manager.MarkerUserInputs = markerController.GetAnswerTagPos(manager.UserMarkerText);
        // Copied so the offsets added below and the sort in AddMarkerTag leave
        // manager.MarkerUserInputs unchanged.
        List<MarkerUserInput> userInputs = DeepCopy(manager.MarkerUserInputs);
        userInputs = OffSetUserInputText(tempAnswerString, userInputs);
        tempAnswerString = AddMarkerTag(tempAnswerString, userInputs);
        answerField.text = tempAnswerString;
    }

    /// <summary>
    /// Maps raw-text positions onto text that already holds tags: every character from a '&lt;'
    /// through its '&gt;' adds one to each position at or after the current index. Because the test
    /// reads the already shifted value, a position at a tag's start is carried past the whole tag,
    /// so in "&lt;b&gt;ab" raw start 0 becomes 1 at '&lt;', 2 at 'b', 3 at '&gt;', landing on 'a'.
    /// Entries are changed in place.
    /// </summary>
    private List<MarkerUserInput> OffSetUserInputText(string text, List<MarkerUserInput> userInputs)
    {
        var len = text.Length;
        var listLength = userInputs.Count();

        bool onCommand = false;
        for (int i = 0; i < len; i++)
        {
            if (text.Substring(i, 1) == "<")
            {
                onCommand = true;
            }
            if (onCommand)
            {
                for (int j = 0; j < listLength; j++)
                {
                    if (i <= userInputs[j].start_position)
                    {
                        userInputs[j].start_position += 1;
                    }
                    if (i <= userInputs[j].end_position)
                    {
                        userInputs[j].end_position += 1;
                    }
                }
            }
            if (text.Substring(i, 1) == ">")
            {
                onCommand = false;
            }
        }
        return userInputs;
    }

    /// <summary>
    /// Same remapping as OffSetUserInputText, applied in place to the other-answer start and end
    /// positions.
    /// </summary>
    private List<QuestionMarkerOtherAnswerText> OffSetOtherAnswerText(string text, List<QuestionMarkerOtherAnswerText> otherTexts)
    {
        var len = text.Length;
        var listLength = otherTexts.Count();

        bool onCommand = false;
        for (int i = 0; i < len; i++)
        {
            try
            {
                if (text.Substring(i, 1) == "<")
                {
                    onCommand = true;
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
            }

            if (onCommand)
            {
                for (int j = 0; j < listLength; j++)
                {
                    if (i <= otherTexts[j].other_answer_start_position)
                    {
                        otherTexts[j].other_answer_start_position += 1;
                    }
                    if (i <= otherTexts[j].other_answer_end_position)
                    {
                        otherTexts[j].other_answer_end_position += 1;
                    }
                }
            }
            try
            {
                if (text.Substring(i, 1) == ">")
                {
                    onCommand = false;
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
                continue;
            }
        }
        return otherTexts;
    }

    private string AddBoldColorTag(string text, List<QuestionMarkerModelAnswerText> list)
    {
        // Sorting by end position, largest first, puts each insertion to the right of every range
        // still to be processed, so their raw positions stay valid.
        list.Sort((a, b) => { return b.model_answer_end_position - a.model_answer_end_position; });

        foreach (var temp in list)
        {
            // Inserting at the same index pushes earlier text right, so each pair is inserted
            // inner tag first and reads <color=…><b>span</b></color>; Replace then swaps the only
            // placeholder still present, the one just inserted, for this entry's color.
            text = text
                .Insert(temp.model_answer_end_position, TEXT_COLOR_END_TAG)
                .Insert(temp.model_answer_end_position, TEXT_BOLD_END_TAG)
                .Insert(temp.model_answer_start_position, TEXT_BOLD_START_TAG)
                .Insert(temp.model_answer_start_position, TEXT_COLOR_START_TAG)
                .Replace("#123456", temp.model_answer_text_color);
        }
        return text;
    }

    private string AddColorTag(string text, List<QuestionMarkerOtherAnswerText> list)
    {
        // Same right-to-left order as AddBoldColorTag, with color tags only.
        list.Sort((a, b) => { return b.other_answer_end_position - a.other_answer_end_position; });

        foreach (var temp in list)
        {
            // Insert throws when a position lies outside the text; since text is reassigned only
            // after the whole chain, that entry adds no tags and the rest still run.
            try
            {
                text = text
                .Insert(temp.other_answer_end_position, TEXT_COLOR_END_TAG)
                .Insert(temp.other_answer_start_position, TEXT_COLOR_START_TAG)
                .Replace("#123456", temp.other_answer_text_color);
            }
            catch (System.ArgumentOutOfRangeException)
            {
                continue;
            }
        }
        return text;
    }

    private string AddMarkerTag(string text, List<MarkerUserInput> list)
    {
        // User marks use the same right-to-left insertion, but here an out-of-range position
        // throws out of SetText.
        list.Sort((a, b) => { return b.end_position - a.end_position; });

        foreach (var temp in list)
        {
            text = text
                .Insert(temp.end_position, MARK_END_TAG)
                .Insert(temp.start_position, MARK_START_TAG);
        }
        return text;
    }

    /// <summary>
    /// Copies only the two positions into new objects, so later edits to the copies never reach the
    /// source entries.
    /// </summary>
    private List<MarkerUserInput> DeepCopy(List<MarkerUserInput> list)
    {
        List<MarkerUserInput> newList = new List<MarkerUserInput>();
        foreach (var temp in list)
        {
            MarkerUserInput tempInput = new MarkerUserInput();
            tempInput.start_position = temp.start_position;
            tempInput.end_position = temp.end_position;
            newList.Add(tempInput);
        }
        return newList;
    }
    /// <summary>
    /// The serialized pencilFooter is replaced by a scene lookup, which finds the footer only while
    /// it is active; PenIcon is switched off as well so it stays hidden if PencilPanels is turned
    /// back on elsewhere.
    /// </summary>
    private void setFooter()
    {
        int i = manager.CurrentQuestionIndex;
        pencilFooter = GameObject.Find("PencilFooter");
        pencilFooter.transform.Find("PencilPanels").gameObject.SetActive(false);
        pencilFooter.transform.Find("PencilPanels/PenIcon").gameObject.SetActive(false);
    }

    // UIタイプによって文言、フォントサイズを変える
    private Dictionary<string, string> CustomMarkerTextAndFontSize()
    {
        // Every branch adds both text and font_size, the two keys OnEnable reads.
        string uiType = Jaltalia.Setting.CheckUIType();
        Dictionary<string, string> result = new Dictionary<string, string>();
        // Selects legend wording and size by UI type. The one listed workbook id also gets the
        // drametia_upper legend. font_size is parsed with int.Parse, so it must stay numeric.
        if (uiType == "drametia_lower")
        {
            result.Add("text", "<color=#565F70>せいかい（ひっす）:</color><color=#2878DC><b>あお（ふとい）</b></color><color=#565F70>せいかい（にんい）:</color><color=#2878DC>あお（ほそい）</color>");
            result.Add("font_size", "25");
        }
        else if (uiType == "drametia_upper" || manager.WorkBookId == "f4d7bd3c-6826-4872-8393-8fc41b85f855")
        {
            result.Add("text", "<color=#565F70>せいかい（ひっす）:</color> <color=#2878DC><b>青（太い）</b></color> <color=#565F70>せいかい（にんい）:</color><color=#2878DC>青（細い）</color>");
            result.Add("font_size", "25");
        }
        else
        {
            result.Add("text", "<color=#565F70>正解 （必須）\u3000:</color> <color=#2878DC><b>青（太）</b></color> <color=#565F70>正解（任意）\u3000: </color><color=#2878DC>青（細）</color>");
            result.Add("font_size", "31");
        }
        return result;
    }


    private void OnDestroy()
    {
        pencilFooter = null;
        controller = null;
        manager = null;
        answerField = null;
    }
}
