/*
 * Creates one workbook panel per workbook from a Resources prefab, keeps the panels in a
 * dictionary keyed by workbook_id, and routes show, hide, scroll and term-button requests to the
 * matching panel. Start must run before LoadWorkbook or the Display methods, because it finds the
 * WorkbooksManager, loads the prefab and sorts the manager's book list in place by
 * workbook_sort_order. A second dictionary records which ids have been loaded, and the Show
 * methods check it before indexing, so calls for unloaded ids do nothing. A static Instance
 * property finds the scene's BlocksList lazily and logs a warning when there is none.
 */
using Jaltalia;
using Jaltalia.Model;
using Toc = Jaltalia.Toc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BlocksList : MonoBehaviour
{
    string prefabPath = "Prefabs/List";

    [SerializeField]
    GameObject workbookPrefab;

    private static BlocksList _instance;

    /// <summary>
    /// Caches the first instance found; if none exists it logs and returns null, and the search
    /// runs again on each later access.
    /// </summary>
    public static BlocksList Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (BlocksList)FindObjectOfType(typeof(BlocksList));

                if (_instance == null)
                {
                    Jaltalia.Log.Logger.Warning(typeof(BlocksList) + "is nothing");
                }
            }
            return _instance;
        }
    }

    WorkbooksManager manager;

    Dictionary<string, Toc.Workbook> workbookPanelDict = new Dictionary<string, Toc.Workbook>();
    Dictionary<string, bool> isFinishedWorkbookLoading = new Dictionary<string, bool>();

    public bool loaded = false;

    void Start()
    {
        manager = FindObjectOfType<WorkbooksManager>();
        workbookPrefab = (GameObject)Resources.Load(prefabPath + "/WorkbookPanel");
        manager.WorkbookSO.books.Sort((a, b) => a.workbook_sort_order.CompareTo(b.workbook_sort_order));
    }

    /// <summary>
    /// Prefers saveId over currentId: with saveId set, id must equal it; otherwise, with currentId
    /// set, id must equal that; if both are null or empty, any id matches. For example id "b",
    /// current "b", save "a" gives false.
    /// </summary>
    public bool IsIdEqualCurrentIdOrSaveId(string id, string currentId, string saveId)
    {
        var result = true;
        if (!string.IsNullOrEmpty(saveId))
        {
            if (id != saveId)
            {
                result = false;
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(currentId))
            {
                if (id != currentId)
                {
                    result = false;
                }
            }
        }
        return result;
    }


    /// <summary>
    /// Shows only the panel for wId and hides all the others; an unknown wId leaves every panel as
    /// it was.
    /// </summary>
    public void DialogDisplayActive(string wId, bool isDialogActive = false)
    {
        if (workbookPanelDict.ContainsKey(wId))
        {
            foreach (var kvp in workbookPanelDict)
            {
                string key = kvp.Key;
                Toc.Workbook value = kvp.Value;

                if (key == wId)
                {
                    value.gameObject.SetActive(true);
                    value.SetListDialogActive(isDialogActive);
                }
                else
                {
                    value.gameObject.SetActive(false);
                }

            }
        }
    }

    public void DisplayAllWorkbook()
    {
        foreach (var Workbook in manager.WorkbookSO.books)
        {
            LoadWorkbook(Workbook);
        }
    }

    public void DisplayCurrentWorkbook()
    {
        LoadWorkbook(manager.CurrentWorkbook);
    }

    public void LoadWorkbook(Workbook workbook)
    {
        // Loading the same id twice creates no second panel; loaded is set to true even when
        // nothing new is added.
        if (!isFinishedWorkbookLoading.ContainsKey(workbook.workbook_id))
        {

            GameObject newWorkbookPanel = Instantiate(workbookPrefab, this.gameObject.transform);

            Toc.Workbook workbookPanel = newWorkbookPanel.GetComponent<Toc.Workbook>();


            workbookPanel.WorkbookData = workbook;

            if (!workbookPanelDict.ContainsKey(workbook.workbook_id))
                workbookPanelDict.Add(workbook.workbook_id, workbookPanel);

            isFinishedWorkbookLoading.Add(workbook.workbook_id, true);
        }

        loaded = true;
    }


    public void ShowWorkbook(string workbookId, bool showDialog = false)
    {
        if (isFinishedWorkbookLoading.ContainsKey(workbookId))
        {
            workbookPanelDict[workbookId].ShowAll(showDialog);
        }
    }

    public void ShowSpecificItem(string workbookId, string blockId, string chapterId, string sectionId, bool showDialog = false)
    {
        if (isFinishedWorkbookLoading.ContainsKey(workbookId))
        {
            workbookPanelDict[workbookId].ShowSelectedItem(blockId, chapterId, sectionId, showDialog);
        }
    }

    public void CloseAllWorkbooks()
    {
        foreach (var kvp in workbookPanelDict)
        {
            string key = kvp.Key;
            Toc.Workbook value = kvp.Value;
            value.gameObject.SetActive(false);
        }
    }

    public TermButton GetTermButton(string workbookId, string blockId, string chapterId, string sectionId, string termId)
    {
        // Throws KeyNotFoundException if workbookId has no panel, unlike the Show methods, which
        // check first.
        return workbookPanelDict[workbookId].GetTermButton(blockId, chapterId, sectionId, termId);
    }


    public void SetCurrentWorkbookScrollActive(bool isActive)
    {
        if (!workbookPanelDict.ContainsKey(manager.CurrentWorkBookId))
        {
            return;
        }

        workbookPanelDict[manager.CurrentWorkBookId].SetScrollActive(isActive);
    }

    /// <summary>
    /// Destroys every object tagged ReviewInstance, and the object named isReviewButton if it is
    /// found.
    /// </summary>
    public void DestroyReviewData()
    {

        var reviewData = GameObject.FindGameObjectsWithTag("ReviewInstance");
        var isReviewButton = GameObject.Find("isReviewButton");
        //DestroyArray

        if (reviewData.Length != 0)
        {
            foreach (var instance in reviewData)
            {
                Destroy(instance);
            }
            reviewData.ToList().Clear();
        }

        if (isReviewButton)
        {
            Destroy(isReviewButton);
            isReviewButton = null;
        }
    }

    void OnDestroy()
    {
    }
}
