/*
 * Opens the image modal for a chosen footer image. The click hides every image in the modal's
 * panel, records the selected index on the manager and re-activates the modal, so its enable logic
 * runs again for that image.
 */
using UnityEngine;

public class SkillFooterImage : MonoBehaviour
{
    // 図表をモーダルウインドウで表示する

    private GameObject skillFooterImageModal;
    private Manager manager;
    void Start()
    {
        manager = FindObjectOfType<Manager>();
        GameObject footerPopupCanvas = GameObject.Find("FooterPopupCanvas");
        // The canvas must be named FooterPopupCanvas and have a direct child
        // SkillFooterImageModal.
        skillFooterImageModal = footerPopupCanvas.transform.Find("SkillFooterImageModal").gameObject;
    }

    void OnDestroy()
    {
        skillFooterImageModal = null;
        manager = null;
    }

    public void OnClick(int number)
    {
        foreach (RectTransform childRect in skillFooterImageModal.transform.Find("MovingPanel/MaskPanel/FooterImagePanel").gameObject.GetComponent<RectTransform>())
        {
            childRect.gameObject.SetActive(false);
        }

        // Toggling off and then on makes the enable code run again even when the modal is already
        // open.
        skillFooterImageModal.SetActive(false);
        manager.SelectedImage = number;
        skillFooterImageModal.SetActive(true);

        manager.ModalWindowFlag = true;
    }
}
