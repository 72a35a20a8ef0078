/*
 * Opens the tutorial list as a modal when the help button's On handler runs.
 */
using UnityEngine;
using Jaltalia;

public class HelpButton : MonoBehaviour
{
    void Start()
    {

    }

    /// <summary>
    /// ヘルプボタンを押したときの処理
    /// </summary>
    public void On()
    {
        // GameObject.Find only sees active objects, so CanvasTutorialList must be active, while
        // its child panel may be inactive.
        var currentTutorialList = GameObject.Find("CanvasTutorialList").transform.Find("TutorialListPanel").gameObject;
        currentTutorialList.SetActive(true);
        currentTutorialList.GetComponent<TutorialList>().SetModal();
    }
}
