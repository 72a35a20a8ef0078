/*
 * Opens the footer image modal on a chosen image. Start caches the Manager and the modal under
 * FooterPopupCanvas. OnClick hides every image under the modal's panel, stores the number in the
 * Manager and restarts the modal.
 */
using UnityEngine;

public class ChangeFooterImage : MonoBehaviour
{
  private GameObject skillFooterImageModal;
	private GameObject footerImagePanel;
	private GameObject modal;
  private Manager manager;

  void Start()
  {
    manager = FindObjectOfType<Manager>();
    GameObject footerPopupCanvas = GameObject.Find("FooterPopupCanvas");
    skillFooterImageModal = footerPopupCanvas.transform.Find("SkillFooterImageModal").gameObject;
  }

  void OnDestroy()
  {
    skillFooterImageModal = null;
    footerImagePanel = null;
    modal = null;
    manager = null;
  }

  public void OnClick(int number) {
		footerImagePanel = skillFooterImageModal.transform.Find("MovingPanel/MaskPanel/FooterImagePanel").gameObject;
		foreach (RectTransform image in footerImagePanel.GetComponent<RectTransform> ()){
			image.gameObject.SetActive(false);
		}
    // Turning the modal off and back on makes Unity run its components' OnDisable and OnEnable
    // again, so they pick up the new SelectedImage even when the modal was already open.
    skillFooterImageModal.SetActive(false);
    manager.SelectedImage = number;
    skillFooterImageModal.SetActive(true);
	manager.ModalWindowFlag = true;
  }
}
