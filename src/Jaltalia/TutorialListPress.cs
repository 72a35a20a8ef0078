/*
 * Opens a tutorial when clicked. It reads the TutorialListItem on its parent object, activates
 * that item's popup canvas, and passes the item's id, image count and name to TutorialPopup.Open.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Jaltalia
{
	
    public class TutorialListPress : MonoBehaviour, IPointerClickHandler
	{
		public void OnPointerClick(PointerEventData eventData) {
			GameObject item = this.transform.parent.gameObject;
			TutorialListItem tutorialItem = item.GetComponent<TutorialListItem>();
			tutorialItem.canvasTutorial.SetActive(true);
			tutorialItem.canvasTutorial.GetComponent<TutorialPopup>().Open(tutorialItem.tutorial_id, tutorialItem.images, tutorialItem.item_name);
		}
    }
}
