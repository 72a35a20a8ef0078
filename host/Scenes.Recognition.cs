// StudyScene's handwriting and link part: the Inspector's wiring of the contact-column button (the footer's pop-up
// button), the workbook-link button and the link rows (Resources/prefabs.recognition.json lists their components); the
// size of the recognition pad's writing box (strokes are kept within it).
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void StudyScene_Recognition()
        {
            Wire("FooterCanvas", "Footer", "Footer", "popupButton", "Footer/ContactColumnPopupButton");
            Resources.Load<GameObject>("Prefabs/Study/square").GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
        }
    }
}
