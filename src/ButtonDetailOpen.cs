/*
 * Clicking enables the canvas on the object named DetailCanvas. Start looks up the
 * WorkbooksManager, the SectionAndTermContent object and a button prefab from Resources, and
 * OnDestroy clears those references.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ButtonDetailOpen : MonoBehaviour
{
    WorkbooksManager manager;
    GameObject content;
    GameObject buttonPrefab;

    // Start is called before the first frame update
    void Start()
    {
        manager = FindObjectOfType<WorkbooksManager>();
        content = GameObject.Find("SectionAndTermContent");
        buttonPrefab = (GameObject)Resources.Load("Prefabs/List/ButtonSectionAndTerm");
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetSectionAndTermButtonName()
    {
    }

    public void OnClick() {
        GameObject.Find("DetailCanvas").GetComponent<Canvas>().enabled = true;
    }


    void OnDestroy()
    {
        manager = null;
        content = null;
        buttonPrefab = null;
    }
}
