/*
 * Holds a link target and a label. Setting Title writes it, prefixed with "・", into the TMP_Text
 * on the same object, and a click opens the stored URL with Application.OpenURL.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ExternalLink : MonoBehaviour
{
    private string url;
    private string title;

    public string Url{
        set{ url = value;}
    }

    public void OnClick()
    {
        Application.OpenURL(url);
    }

    public string Title
    {
        set{
            title = "・" + value;
            gameObject.GetComponent<TMP_Text>().text = title;
        }
    }

    void OnDestroy() {
      url = null;
      title = null;
    }
}
