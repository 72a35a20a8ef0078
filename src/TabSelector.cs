/*
 * Shows one tab body at a time, starting with the first pair and switching to whichever label is
 * clicked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[AddComponentMenu("UI/Jaltalia/Tab Selector")]
public class TabSelector : MonoBehaviour
{
	[System.Serializable]
	public struct LabelBodyPair
	{
		public Button label;
		public CanvasRenderer body;

		public void SetActive(bool b)
		{
			// The open tab's label is disabled.
			label.interactable = !b;
			body.gameObject.SetActive(b);
		}
	}

	public List<LabelBodyPair> pairs;

    // Start is called before the first frame update
    void Start()
    {
        pairs.ForEach(pair=>
		{
			// Struct equality compares both fields, so a duplicate of the first pair also starts
			// active.
			pair.SetActive(pair.Equals(pairs.First()));

			pair.label.onClick.AddListener(()=>
			{
				// Hiding every pair first leaves only the clicked one visible.
				pairs.ForEach(p=>p.SetActive(false));

				pair.SetActive(true);
			});
		});
    }
}
