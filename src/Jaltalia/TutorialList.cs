/*
 * Builds the tutorial menu from the Json/Tutorial resource and manages the modal state around it.
 * OnEnable records the active scene. In StudyScene it finds the Manager. In WelcomeScene it
 * disables every ScrollWheel in the scene, remembers them, and re-enables only the one on this
 * list's scroll view. Start creates category headers and their items in order, putting categories
 * 1-6 in the left grid and the rest in the right. Close undoes the OnEnable changes for the same
 * scene, so OnEnable must have run before Close.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Jaltalia
{
	public class TutorialList : MonoBehaviour
	{
		[SerializeField] GameObject scrollView;
		public GameObject listContent;

		public GameObject gridLeft;
		public GameObject gridRight;
		public GameObject categoryPrefab;
		public GameObject itemPrefab;

		public GameObject panelTutorial;

		private Manager manager;

		private string sceneName;
		private string studySceneName;
		private Scene welcomeScene;
		private List<ScrollWheel> swList;

		void Awake () {
			studySceneName = "StudyScene";
			welcomeScene = SceneManager.GetSceneByName("WelcomeScene");
		}

		void OnEnable()
		{
			sceneName = SceneManager.GetActiveScene().name;

			if (studySceneName.Equals(sceneName)) {
				manager = GameObject.FindObjectOfType<Manager>();
			}

			// For welcome scene
			if (sceneName == "WelcomeScene") {
				swList = new List<ScrollWheel>();

				foreach (GameObject obj in welcomeScene.GetRootGameObjects())
				{
					ScrollWheel[] scrollBarArray = obj.GetComponentsInChildren<ScrollWheel>(true);
					foreach (ScrollWheel scrBar in scrollBarArray) {
						scrBar.enabled = false;
						swList.Add(scrBar);
					}
				}

				// Every wheel was just turned off, this one included if it is in the scene, so
				// turning it back on leaves only the list responding to scrolling.
				scrollView.GetComponent<ScrollWheel>().enabled = true;
			}
		}

		// Use this for initialization
		void Start()
		{
			string json_text = Resources.Load<TextAsset>("Json/Tutorial").ToString();
			var json_nodes = JsonNode.Parse(json_text);
			int n = 0;

			foreach (var n_json in json_nodes) {
				n++;
			}
			
			// Categories are created in category_order from 1 to n, where n is the number of
			// top-level JSON entries. An entry whose order falls outside that range is never
			// shown, and two entries with the same order both appear.
			for (int i = 1; i <= n; i++)
			{
				foreach (var json in json_nodes) {
					
					if (i == json["category_order"].GetInt())
					{
						//Generate category name.
						GameObject categoryObj = CreateCategoryAndItemObject(categoryPrefab, i);
						TutorialListCategory tutoCategory = categoryObj.GetComponent<TutorialListCategory>();
						tutoCategory.SetText(json["category_name"].GetString());
						
						int m = 0;
						foreach (var m_json in json["item"]) {
							m++;
						}

						//Generate item name.
						for (int j = 1; j <= m; j++)
						{
							foreach (var t_json in json["item"]) {
								if (j == t_json["item_order"].GetInt())
								{
									GameObject itemObj = CreateCategoryAndItemObject(itemPrefab, i);
									TutorialListItem tutoItem = itemObj.GetComponent<TutorialListItem>();
									tutoItem.SetPanel(panelTutorial);
									tutoItem.SetText(t_json["name"].GetString());
									tutoItem.SetId(t_json["id"].GetInt(), t_json["images"].GetInt(), t_json["name"].GetString());
								}
							}
						}
					}
				}
			}
		}

		private GameObject CreateCategoryAndItemObject(GameObject prefab, int category_order)
		{
			GameObject generateObject = null;
			
			// For example, category_order 6 goes to the left grid and 7 to the right.
			if (category_order < 7) {
				generateObject = Instantiate(prefab, gridLeft.transform);
			} else {
				generateObject = Instantiate(prefab, gridRight.transform);
			}

			return generateObject;
		}

		public void SetModal() {
			scrollView.GetComponent<ScrollWheel>().SetModal();
		}

		public void Close(){
			SettingControl.EnableButtons();

			// Expects a child named "Toggle"; without one, Find returns null and this line throws.
			gameObject.transform.Find("Toggle").gameObject.SetActive(false);
			gameObject.SetActive(false);
			scrollView.GetComponent<ScrollWheel>().UnsetModal();

			if (studySceneName.Equals(sceneName)) {
				// manager is set only by OnEnable in StudyScene, which is why this uses the same
				// scene check.
				manager.ModalWindowFlag = false;
			}

			// For welcome scene
			if (sceneName == "WelcomeScene") {
				foreach (ScrollWheel sw in swList) {
					sw.enabled = true;
				}
			}

			// For licensed
			GameObject license = GameObject.FindGameObjectWithTag("GroupLicenseCanvas");
			// The license list's wheel is re-enabled whenever an object tagged GroupLicenseCanvas
			// exists, whatever the scene.
			if (license != null) {
				license.transform.Find("GroupLicenseList").GetComponent<ScrollWheel>().enabled = true;
			}
		}
	}
}
