/*
 * Shows one footer image inside a modal panel. On enable, the image comes either from a named drag
 * panel's last loaded path or from the current question's footer image id resolved to a file. The
 * drag panel is used when DragPanelName was called beforehand, and the name is then cleared. Zoom
 * is reset, and once the sprite has loaded, Update shows the image and extends the panel's height
 * by the image's height.
 */
using Jaltalia;
using UnityEngine;
using UnityEngine.UI;

public class SkillFooterImageModal : MonoBehaviour
{
    private Manager manager;
    private Controller c;

    private GameObject footerImagePanel;
    private RectTransform footerImagePanelRect;
    /// <summary>
    /// The panel size captured at startup, restored on every enable so heights added before do not
    /// pile up.
    /// </summary>
    private Vector2 footerImagePanelInitSize;
    public string dragPanelName;

    private Transform f_imgTransform;
    private LoadImageHandler fImg;
    /// <summary>
    /// Makes the show-and-resize step in Update run once per enable.
    /// </summary>
    private bool once;

    void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
        footerImagePanel = gameObject.transform.Find("MovingPanel/MaskPanel/FooterImagePanel").gameObject;
        footerImagePanelRect = footerImagePanel.GetComponent<RectTransform>();
        footerImagePanelInitSize = footerImagePanelRect.sizeDelta;
    }

    void OnDestroy()
    {
        manager = null;
        c = null;
        footerImagePanel = null;
        footerImagePanelRect = null;
        dragPanelName = null;
        f_imgTransform = null;
        fImg = null;
    }

    private void OnEnable()
    {
        once = false;

        // Returns the panel to its original size before another image is shown.
        footerImagePanelRect.sizeDelta = footerImagePanelInitSize;

        // SelectedImage is zero-based, so index 0 maps to the child named FooterImage1.
        f_imgTransform = footerImagePanel.transform.Find($"FooterImage{manager.SelectedImage + 1}");
        fImg = f_imgTransform.gameObject.GetComponent<LoadImageHandler>();
        fImg.Init();
        f_imgTransform.gameObject.GetComponent<AspectRatioFitter>();

        if (dragPanelName != "")
        {
            Transform dragPanel = GameObject.Find(dragPanelName).transform;

            LoadImageHandler f_imgHandler;
            // Drag panels hold their picture in a child named "Image"; any other named object uses
            // "AnswerImage".
            if (dragPanelName.Contains("DragPanel"))
            {
                f_imgHandler = dragPanel.Find("Image").GetComponent<LoadImageHandler>();
            }
            else
            {
                f_imgHandler = dragPanel.Find("AnswerImage").GetComponent<LoadImageHandler>();
            }

            string path = f_imgHandler.GetLastPath();
            if (!string.IsNullOrEmpty(path))
            {
                LoadAndPlayImageWithLoadAnimation(path);
            }
            else
            {
                // Without a stored path the modal image is switched off.
                fImg.Active(false);
            }
        }
        else
        {
            int questionIndex = manager.CurrentQuestionIndex - 1;
            string f_imgId = manager.FooterImageIds[questionIndex][manager.SelectedImage];
            // Loads only if the id is set, known in the URL table and mapped to a non-empty value.
            // Otherwise nothing is loaded, and Update never shows the image.
            if (
                !string.IsNullOrEmpty(f_imgId) &&
                manager.AllImageUrls.ContainsKey(f_imgId) &&
                !string.IsNullOrEmpty(manager.AllImageUrls[f_imgId]))
            {
                // プレビューからの表示
                string path = JaltaliaPath.ImagePath() + manager.AllImageUrls[f_imgId];
                // A missing file is skipped without an error.
                if (ImageReader.Exists(path))
                {
                    LoadAndPlayImage(path);
                }
            }
        }

        foreach (Transform childTransform in footerImagePanel.transform)
        {
            // Resets every image's scale to 1, clearing any zoom applied while it was last shown.
            childTransform.localScale = new Vector3(1f, 1f, 1f);
        }

        // Cleared so the next opening falls back to the footer image unless DragPanelName is
        // called again.
        dragPanelName = "";
    }

    private void Update()
    {
        // Waits until the loader has set a sprite, which may take several frames after the load
        // starts.
        if (once == false && fImg.currentImage.sprite != null)
        {
            f_imgTransform.gameObject.SetActive(true);
            PositionCenteredMove(f_imgTransform);
            once = true;
        }
    }

    /// <summary>
    /// Must be called before the modal is enabled for the drag panel image to be used.
    /// </summary>
    public void DragPanelName(string dragPanelName)
    {
        this.dragPanelName = dragPanelName;
    }

    private void PositionCenteredMove(Transform footerImageTransform)
    {
        float footerImageHeight = footerImageTransform.GetComponent<RectTransform>().sizeDelta.y;
        // The panel's new height is its original height plus the image's height.
        float tempHeight = footerImagePanelInitSize.y + footerImageHeight;
        footerImagePanelRect.sizeDelta = new Vector2(footerImagePanelInitSize.x, tempHeight);
    }

    private void LoadAndPlayImage(string path)
    {
        fImg.Add(path);
        fImg.Active(true);
        fImg.Loading();
    }

    private void LoadAndPlayImageWithLoadAnimation(string path)
    {
        LoadAndPlayImage(path);
    }
}
