// StudyScene's grading part: the Inspector's wiring of the grading prefabs (Resources/prefabs.grading.json lists their
// components) that grading, the result screen, the memo and the message to the teacher rely on.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void StudyScene_Grading()
        {
            Wire("HeaderCanvas", "Header/GradeButtonPanel/GradeButton", "GradeButton", "gradeButtonPanel", "Header/GradeButtonPanel");
            // Buttons whose onClick the Inspector wires to a method of a component beside them.
            Clicks("HeaderCanvas", "Header/GradeButtonPanel/GradeButton", "GradeButton.OnClick");
            Clicks("HeaderCanvas", "Header/GradeButtonPanel/GradeResultButton", "GradeResultButton.OnClick");
            Clicks("HeaderCanvas", "Header/ExitPageButton", "ExitButton.OnClick");
            Clicks("HeaderCanvas", "Header/FlagButton", "FlagButton.OnClick");
            Clicks("GradeResultCanvas", "BackWelcomeSceneButton", "ResultSendButton.OnClick");
            Clicks("NoSkillAnswerCanvas", "AnswerMenuPanel/DescAndMessagePanel/ReviewButton", "ReviewFlagButton.OnClick");
            Clicks("NoSkillAnswerCanvas", "AnswerMenuPanel/DescAndMessagePanel/MessageButton", "MessageButton.OnClick");
        }

        static void Clicks(string prefab, string path, string target)
        {
            PrefabOnClick(Resources.Load<GameObject>("Prefabs/Study/" + prefab).transform.Find(path).gameObject, target);
        }
    }
}
