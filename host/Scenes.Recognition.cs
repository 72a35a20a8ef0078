// StudyScene's handwriting part: the size the Inspector gives the recognition pad's writing box (the strokes are kept
// within it), and the pad's stroke data, which Unity's serializer makes for the prefab (saved inactive, so it isn't woken
// before the first field is tapped).
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void StudyScene_Recognition()
        {
            var pad = Resources.Load<GameObject>("Prefabs/Study/TextRecognizeCanvas").transform.Find("TextRecognizePanel/WhiteBoard/WritingSpace");
            pad.GetComponent<TextDraw>().data = new RecognizeData { strokes = new List<Lines>() };
            Resources.Load<GameObject>("Prefabs/Study/square").GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
        }
    }
}
