// The pop-ups' part of StudyScene: the Inspector's wiring of the explanation button (Resources/prefabs.popups.json lists
// the pop-ups' components).
namespace Host
{
    public static partial class Scenes
    {
        static void StudyScene_Popups()
        {
            Clicks("NoSkillAnswerCanvas", "AnswerMenuPanel/DescAndMessagePanel/DescriptionButton", "DescriptionButton.ShowDescription");
        }
    }
}
