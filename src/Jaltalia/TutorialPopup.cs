/*
 * Shows one tutorial by instantiating the TutorialContents prefab under itself and resetting that
 * copy's Tutorial component. Opening again destroys the earlier contents first, and Close hides
 * the popup and destroys the current contents.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{
	public class TutorialPopup : MonoBehaviour
	{
		GameObject contents;
		[SerializeField] public GameObject buttonClose;
		
		public void Open(int tutorial_id, int images, string item_name, bool loading = false)
		{
			GameObject prefab = (GameObject)Resources.Load("Prefabs/Tutorial/TutorialContents");
			if (contents != null) {
				Destroy(contents);
				contents = null;
			}
			contents = Instantiate(prefab, transform);

			if (loading) {
				// Loading mode makes the popup's background image fully transparent and hides its
				// close button.
				GetComponent<Image>().color = new Color(0, 0, 0, 0);
				buttonClose.SetActive(false);
			}

			contents.GetComponent<Tutorial>().Reset(tutorial_id, images, item_name, loading);
		}

		public void Close()
		{
			gameObject.SetActive(false);
			Destroy(contents);
			contents = null;
		}
	}
}
