// StudyScene's handwriting and link part: the Inspector's wiring of the contact-column button (the footer's pop-up
// button), the workbook-link button and the link rows (Resources/prefabs.recognition.json lists their components); the
// size of the recognition pad's writing box (strokes are kept within it), and the pad's stroke data, which Unity's
// serializer makes for the prefab (saved inactive, so it isn't woken before the first field is tapped).
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void StudyScene_Recognition()
        {
            Wire("FooterCanvas", "Footer", "Footer", "popupButton", "Footer/ContactColumnPopupButton");
            Clicks("FooterCanvas", "Footer/ContactColumnPopupButton", "ContactColumnPopupButton.OnClick");
            Clicks("HeaderCanvas", "Header/WorkBookButton", "WorkBookButton.ShowWorkBookLink");
            PrefabOnClick(Resources.Load<GameObject>("Prefabs/Study/ExternalLinkText"), "ExternalLink.OnClick");
            var pad = Resources.Load<GameObject>("Prefabs/Study/TextRecognizeCanvas").transform.Find("TextRecognizePanel/WhiteBoard/WritingSpace");
            pad.GetComponent<TextDraw>().data = new RecognizeData { strokes = new List<Lines>() };
            Resources.Load<GameObject>("Prefabs/Study/square").GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
        }
    }
}
