// StudyScene's start-up and answering part: the roots the answering code finds by name, and the Inspector's wiring of
// the study prefabs' fields (Resources/prefabs.study.json and prefabs.mixed.json list their components) that the code
// relies on.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static partial class Scenes
    {
        static void StudyScene_Study()
        {
            // Controller.Awake finds the wait circle by name (GameObject.Find sees active objects only); Start shows it
            // and WaitCircle hides it when the question's images have loaded.
            SceneManager.GetActiveScene().GetRootGameObjects().First(go => go.name == "CanvasWaitCircle").SetActive(true);

            Wire("HeaderCanvas", "Header", "QuestionMoveButton", "leftButton", "Header/PrevQuestionButton");
            Wire("HeaderCanvas", "Header", "QuestionMoveButton", "rightButton", "Header/NextQuestionButton");
            Wire("NoSkillAnswerCanvas", "CommonAnswerPanel", "NoSkillQuestionAnswerPanel", "commonAnswerPanel", "CommonAnswerPanel");
            Wire("NoSkillAnswerCanvas", "CommonAnswerPanel", "NoSkillQuestionAnswerPanel", "answerMenuPanel", "AnswerMenuPanel");
            Wire("DNDCanvas", "DragDropScreen/Footer/DragDropFooter/PrevDragImageButton", "DragDropFooterButton", "scrollRect",
                "DragDropScreen/Footer/DragDropFooter/ScrollPanel");
            // The mixed drag and drop's footer (Resources/prefabs.mixed.json).
            Wire("DNDFooterCanvas", "MultiDragDropFooter/DragDropFooter/PrevDragImageButton", "DragDropFooterButton", "scrollRect",
                "MultiDragDropFooter/DragDropFooter/ScrollPanel");
        }

        // A prefab's serialized field as the Inspector sets it: the component at path gets the object (or its component of
        // the field's type) at target, both paths from the prefab's root. Instantiate copies re-point it to their own.
        static void Wire(string prefab, string path, string component, string field, string target)
        {
            var root = Resources.Load<GameObject>("Prefabs/Study/" + prefab);
            var owner = (path == "" ? root.transform : root.transform.Find(path)).GetComponents<Component>().First(c => c.GetType().Name == component);
            var f = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var to = target == "" ? root : root.transform.Find(target).gameObject;
            f.SetValue(owner, f.FieldType == typeof(GameObject) ? (object)to : to.GetComponent(f.FieldType));
        }
    }
}
