using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{
	/// <summary>
	/// Header row for one tutorial category; only its label text is set.
	/// </summary>
	public class TutorialListCategory : MonoBehaviour
	{
		[SerializeField] public Text textCategory;
		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{

		}

		//Set the value of the text component to the category name.
		public void SetText(string name) {
			textCategory.text = name;
		}
		
	}
}
