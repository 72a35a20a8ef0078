/*
 * Fills one footer slot by setting its caption and loading the thumbnail from the given path. It
 * wires both the thumbnail and expand buttons to ChangeFooterImage with the slot index. Footer
 * calls SetImage for slots whose image was found and SetThumbnailActive(false) for the others.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FooterImage : MonoBehaviour
{
    [SerializeField] private TMP_Text caption;
    [SerializeField] private LoadImageHandler thumbnail;
    [SerializeField] private Button thumbnailButton;
    [SerializeField] private Button expandButton;
    [SerializeField] private ChangeFooterImage changeFooterImage;

    void OnDestroy()
    {
        caption = null;
        thumbnail = null;
        thumbnailButton = null;
        expandButton = null;
        changeFooterImage = null;
    }

    public void SetImage(string imageId, string caption, int index)
    {
        this.caption.text = caption;

        thumbnail.Init();
        thumbnail.Add(imageId);
        thumbnail.Loading();
        thumbnail.Active(true);

        // Removing the listeners first means a repeated SetImage leaves only one handler on each
        // button.
        thumbnailButton.onClick.RemoveAllListeners();
        thumbnailButton.onClick.AddListener(() =>
        {
            changeFooterImage.OnClick(index);
        });

        expandButton.onClick.RemoveAllListeners();
        expandButton.onClick.AddListener(() =>
        {
            changeFooterImage.OnClick(index);
        });
    }

    public void SetThumbnailActive(bool isActive)
    {
        thumbnail.Active(isActive);
    }
}
