/*
 * Prepares per-field data on the shared Manager for written-answer ("A") fields. InitWordValue
 * replaces every table with an empty dictionary, InitWordDataSecure adds empty containers for one
 * field index, and SetWordData fills those containers from the field's columns and model answers.
 * When is_latex is set, text passes through the StringConverter. This order is required because
 * the fill methods index the dictionaries by field index and write into arrays sized by
 * WordInputFieldLength. Every table uses Add, so each index is registered only once per
 * initialization.
 */
using System.Collections.Generic;
using UnityEngine;

public class WordSetting : MonoBehaviour
{
    Manager manager;
    Controller c;

    Jaltalia.StringConverter sc;

    void Awake ()
    {
        manager = GameObject.FindObjectOfType<Manager>();
        c = GameObject.FindObjectOfType<Controller>();
        sc = new Jaltalia.StringConverter ();
    }

    public void InitWordValue ()
    {
        manager.CurrentSelectWordInputField = -1;
        manager.WordAnswerCaptions = new Dictionary<int, List<string>> ();
        manager.WordAnswerInside = new Dictionary<int, string []> ();
        manager.WordAnswerOutside = new Dictionary<int, List<string>> ();
        manager.WordModelAnswers = new Dictionary<int, List< WordTexts []>> ();
        manager.EachAnswerSpellingInconcistencies = new Dictionary<int, List<List<string []>>> ();
        manager.WordInsideAnswerDescription = new Dictionary<int, List<string>> ();
        manager.NoPerticularFlag = new Dictionary<int, bool []> ();
        manager.NoPerticularGroup = new Dictionary<int, List<int []>> ();
        manager.WordCorrectGroupIndex = new Dictionary<int, List<int>> ();
        manager.WordModelAnswerDisplayText = new Dictionary<int, List<string>> ();
    }

    public void InitWordDataSecure (int afIdx)
    {
        // Both fixed-size arrays below take this length, so column indices written later must stay
        // below it.
        int inputFieldLength = manager.WordInputFieldLength [afIdx];
        List <string> eachAnswerCaptionList = new List<string> ();
        manager.WordAnswerCaptions.Add (afIdx, eachAnswerCaptionList);

        string [] eachAnswerInsideList = new string [inputFieldLength];
        manager.WordAnswerInside.Add (afIdx, eachAnswerInsideList);

        List <string> eachAnswerOutsideList = new List<string> ();
        manager.WordAnswerOutside.Add (afIdx, eachAnswerOutsideList);

        List <string> eachAnswerInputfieldDescriptionList = new List<string> ();
        manager.WordInsideAnswerDescription.Add (afIdx, eachAnswerInputfieldDescriptionList);

        bool [] eachAnswerNoPerticularFlag = new bool [inputFieldLength];
        manager.NoPerticularFlag.Add (afIdx, eachAnswerNoPerticularFlag);

        List <int []> eachAnswerNoPerticularGroup = new List<int []> ();
        manager.NoPerticularGroup.Add (afIdx, eachAnswerNoPerticularGroup);

        List <int> eachAnswerCorrectGroupIndex = new List<int> ();
        manager.WordCorrectGroupIndex.Add (afIdx, eachAnswerCorrectGroupIndex);

        List <string> eachAnswerModelAnswerDisplayText = new List<string> ();
        manager.WordModelAnswerDisplayText.Add (afIdx, eachAnswerModelAnswerDisplayText);

        List <WordTexts []> eachAnswerFieldWordModelAnswer = new List<WordTexts []> ();
        manager.WordModelAnswers.Add (afIdx, eachAnswerFieldWordModelAnswer);

        List <List < string []>> eachAnswerSpellingInconcistency = new List<List< string []>> ();
        manager.EachAnswerSpellingInconcistencies.Add (afIdx, eachAnswerSpellingInconcistency);
    }

    public void SetWordData(AnswerFields af, int afIdx)
    {
        if (af.type == "A")
        {
            // Both helpers write into containers that InitWordDataSecure created for afIdx;
            // without them the dictionary indexer throws KeyNotFoundException.
            SetInputFieldInfo (af, afIdx);
            SetModelAnswerInfo (af, afIdx);

            //check if the jsoan data has the caracter_recognition_type field
            //If not, set it to japanese by default
            string c_r_type = af.character_recognition_type;

            // Null and the empty string both fall back to "japanese". This table also uses Add, so
            // each field index is set once.
            if (string.IsNullOrEmpty (c_r_type))
            {
                manager.CharacterRecognitionType.Add (afIdx, "japanese");
            }
            else
            {
                manager.CharacterRecognitionType.Add (afIdx, c_r_type);
            }
        }
    }

    void SetInputFieldInfo(AnswerFields af, int afIdx)
    {
        int a_fields_count = af.answer_column_count;
        int model_answer_count = af.answers.Count;

        List <int> group = new List < int>();

        // Prefixes are read from answers by column index, so the field needs at least
        // answer_column_count answers.
        for (int i = 0; i < a_fields_count; i++)
        {
            manager.WordInsideAnswerDescription [afIdx].Add (string.Format ("解答欄{0}", i + 1));
            manager.WordAnswerCaptions[afIdx].Add (af.answers [i].prefix);
            // Every column gets the same suffix and display text; only the caption and the
            // numbered description differ.
            manager.WordAnswerOutside[afIdx].Add (af.suffix);

            //if it is latex type, pass it to call
            string afDisplayText = af.display_answer;
            if (af.is_latex)
            {
                afDisplayText = sc.EditLaTexText (af.display_answer);
            }

            manager.WordModelAnswerDisplayText [afIdx].Add (afDisplayText);

            // group ends up as the 1-based column numbers, for example {1, 2, 3} for three
            // columns.
            group.Add (i + 1);

            //Save -1 for each, currently no correct answer group found.
            manager.WordCorrectGroupIndex [afIdx].Add (-1);

            //if the answer contains more than one input fields,
            //it is basically a no perticular group of low and high
            if (a_fields_count > 1)
            {
                // A single-column field leaves its flag at the array default, false.
                manager.NoPerticularFlag [afIdx][i] = true;
            }
        }

        for (int i = 0; i < model_answer_count; i++)
        {
            // ToArray creates a new array on each call, so two model answers over three columns
            // give two separate {1, 2, 3} arrays.
            manager.NoPerticularGroup[afIdx].Add (group.ToArray ());
        }
    }

    void SetModelAnswerInfo(AnswerFields af, int afIdx)
    {
        int modelAnswerCount = af.answers.Count;
        List <string[]> eachAnswerFieldSpellingInconcistnecy = new List<string []> ();
        // This one array is added to WordModelAnswers on every pass, so all entries refer to it;
        // after the loop it holds the first text of each model answer.
        WordTexts [] texts = new WordTexts [modelAnswerCount];

        for (int i = 0; i < modelAnswerCount; i++)
        {
            List <string> tempList = new List<string> ();

            Answers ans = af.answers [i];

            for (int j = 0; j < ans.texts.Count; j++)
            {
                WordTexts text = ans.texts [j];
              
                // The first text is the model answer itself, and later texts go into the spelling
                // list: texts x, y, z give answer x and list y, z.
                if (j < 1)
                {
                    WordTexts txt = text;
                    if (af.is_latex)
                    {
                        txt.value = sc.EditLaTexText (text.value);
                    }
                    texts [i] = txt;
                }

                else
                {
                    if (j < ans.texts.Count)
                    { 
                        if (af.is_latex)
                        {
                            tempList.Add (sc.EditLaTexText (text.value));   
                        }
                        else
                        {
                            tempList.Add (text.value);
                        }
                    }
                }
            }

            manager.WordModelAnswers[afIdx].Add (texts);
            eachAnswerFieldSpellingInconcistnecy.Add (tempList.ToArray ());
        }

        for (int i = 0; i < modelAnswerCount; i++)
        {
            // The same list is added once per model answer, so every entry refers to one list
            // holding all answers' arrays.
            manager.EachAnswerSpellingInconcistencies[afIdx].Add (eachAnswerFieldSpellingInconcistnecy);
        }
    }

    void OnDestroy()
    {
        manager = null;
        c = null;
        sc = null;
    }
}
