// StudyScene's ten-key part: the Inspector's onClick of the number pad's keys (Prefabs/Study/TenKeyCanvas, listed in
// Resources/prefabs.tenkey.json), each calling the pad's TenKeyCanvas with the key's text.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void StudyScene_TenKey()
        {
            var panel = Resources.Load<GameObject>("Prefabs/Study/TenKeyCanvas").transform.Find("TenKeyPanel").gameObject;
            for (int i = 0; i <= 9; i++) PadKey(panel, "Key" + i, "OnClickKey", i.ToString());
            PadKey(panel, "Minus", "OnClickKey", "-");
            PadKey(panel, "Point", "OnClickKey", ".");
            PadKey(panel, "Fraction", "OnClickKey", "\\frac{");
            PadKey(panel, "Denominator", "OnClickKey", "}{");
            PadKey(panel, "FractionEnd", "OnClickKey", "}");
            PadKey(panel, "Backspace", "OnClickBackspace", null);
            PadKey(panel, "Enter", "OnClickEnter", null);
        }

        static void PadKey(GameObject panel, string name, string method, string key)
        {
            var go = Child(panel, name);
            var k = go.GetComponent<TenKey>() ?? go.AddComponent<TenKey>();
            k.method = method;
            k.key = key;
        }
    }

    // A pad key's onClick: TenKeyCanvas.<method>(key) on the pad it belongs to.
    public class TenKey : MonoBehaviour
    {
        public string method, key;

        void Awake()
        {
            var pad = transform.root.GetComponent<TenKeyCanvas>();
            var m = typeof(TenKeyCanvas).GetMethod(method);
            GetComponent<Button>().onClick.AddListener(() => m.Invoke(pad, string.IsNullOrEmpty(key) ? null : new object[] { key }));
        }
    }
}
