using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Jaltalia {
	/// <summary>
	/// Holds what TutorialListPress passes to TutorialPopup.Open. SetId and SetPanel must run
	/// before the row is clicked.
	/// </summary>
	public class TutorialListItem : MonoBehaviour
	{
		[SerializeField] public Text textItemName;
		public int tutorial_id;
		public int images;
		public string item_name;
		public GameObject canvasTutorial;
		// Use this for initialization
		void Start()
		{
			
		}

		//Set the value of the text component to the item name.
		public void SetText(string name)
		{
			textItemName.text = name;
		}

		// Update is called once per frame
		void Update()
		{

		}

		public void SetId(int id, int num, string name)
		{
			tutorial_id = id;
			images = num;
			item_name = name;
		}

		public void SetPanel(GameObject obj) {
			canvasTutorial = obj;
		}
	}
}
