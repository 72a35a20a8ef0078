// StudyScene's grading part: the Inspector's wiring of the grading prefabs (Resources/prefabs.grading.json lists their
// components) that grading, the model answers, the result screen, the memo and the message to the teacher rely on.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void StudyScene_Grading()
        {
            Wire("HeaderCanvas", "Header/GradeButtonPanel/GradeButton", "GradeButton", "gradeButtonPanel", "Header/GradeButtonPanel");
            // The connect line's model answer: the rows it draws between.
            foreach (var row in new[] { "Top", "Bottom" })
                Wire("CombiCanvas", "ConnectLineScreen/ConnectLineModelAnswers", "ConnectLineModelAnswer", "connectLine" + row + "Row",
                    "ConnectLineScreen/ConnectLineRow/ConnectLine" + row + "Row");
            // The memo pad: its drawing space, buttons, the show/hide button and the question (text, formula, image or
            // drop areas) beside it.
            foreach (var (field, path) in new[] { ("textDraw", "TextRecognizePanel/WritingSpace"), ("closeButton", "CloseButton"),
                ("destroyButton", "DestroyButton"), ("destroyButtonShape", "DestroyButton"), ("displayButtonPanel", "DisplayButtonPanel"),
                ("displayText", "DisplayButtonPanel/DisplayText"), ("displayButton", "DisplayButtonPanel/DisplayButton"),
                ("displayButtonText", "DisplayButtonPanel/DisplayButton/Text"), ("displayButtonRect", "DisplayButtonPanel/DisplayButton"),
                ("displayButtonShape", "DisplayButtonPanel/DisplayButton"), ("questionPanel", "QuestionPanel"), ("questionPanelRect", "QuestionPanel"),
                ("questionTextRuby", "QuestionPanel/QuestionRuby"), ("questionTexDraw", "QuestionPanel/QuestionLaTex"),
                ("questionImagePanel", "QuestionPanel/QuestionImagePanel"), ("questionImage", "QuestionPanel/QuestionImagePanel/QuestionImage"),
                ("questionImageAspect", "QuestionPanel/QuestionImagePanel/QuestionImage"), ("dropImagePanel", "QuestionPanel/DropImagePanel"),
                ("dropImage", "QuestionPanel/DropImagePanel/DropImage"), ("dropImageAspect", "QuestionPanel/DropImagePanel/DropImage") })
                Wire("MemoCanvas", "MemoPanel", "Memo", field, "MemoPanel/" + path);
            // The message to the teacher: the panel's input field (whose check keeps the send button off while it is
            // empty) and its send button.
            Child<InputField>(Resources.Load<GameObject>("Prefabs/Study/MessageCanvas"), "MessagePanel/MessageInput");
            Wire("MessageCanvas", "MessagePanel/MessageInput", "MessageInputField", "sendButton", "MessagePanel/SendButton");
            Wire("MessageCanvas", "MessagePanel/SendButton", "QuestionMessageButton", "messagePanel", "MessagePanel");
            Wire("MessageCanvas", "MessagePanel/SendButton", "QuestionMessageButton", "MessageInput", "MessagePanel/MessageInput");
        }
    }
}
