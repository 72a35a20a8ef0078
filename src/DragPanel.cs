/*
 * Handles dragging a single answer card between the footer and the drop panels, and records placed
 * cards as indexes in the Manager's per-panel lists. A static instance id lets only one card move
 * at a time. When a drag begins on a card that sits in a drop panel, its index is removed from
 * that panel's list, and the card is then reparented to a higher ancestor while it follows the
 * pointer. At the end of the drag, which Update also triggers on mouse release, AnswerJudgement
 * adds the index to the drop target's list, destroys the card, rebuilds the footer and panel
 * cards, and scores every drop panel. If a drop happened or the placement count changed, the
 * answer history and auto-save are written.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Jaltalia;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public class DragPanel : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Parent the card ends up under at the end of the drag. DropPanel and DragDropFooter overwrite
    /// it on drop; otherwise it keeps the parent the card had when the drag began.
    /// </summary>
    public Transform parentTransform;
    private bool holdJudgeStatus;
    private Manager manager;
    private DragDropAnswerPanel dragDropAnswerPanel;
    private GameObject content;
    private int beginDragPanelOnDropPanelCount;
    private GameObject dragImage;
    /// <summary>
    /// Cap on indexes per drop panel. A drop onto a panel already holding 20 adds nothing, but the
    /// card is still destroyed and rebuilt.
    /// </summary>
    private const int DropsLimitPerPanel = 20;

    /// <summary>
    /// Shared by all DragPanel instances: holds the instance id of the card being dragged, or null
    /// when no card is moving. Every Awake sets it back to null.
    /// </summary>
    private static int? MovingPanelInstanceID;

    private void Awake()
    {
        parentTransform = transform.parent;
        MovingPanelInstanceID = null;
    }

    void OnEnable()
    {
        manager = FindObjectOfType<Manager>();
        dragDropAnswerPanel = FindObjectOfType<DragDropAnswerPanel>();
        dragImage = gameObject.transform.Find("Image").gameObject;
    }

    void Start()
    {
        GameObject dndCanvas = GameObject.Find("DNDCanvas");
        GameObject dndFooterCanvas = GameObject.Find("DNDFooterCanvas");
        GameObject footer = null;
        // "G" questions use the footer under DNDCanvas and "GC" questions the one under
        // DNDFooterCanvas. Its Content is used later to count the footer cards.
        if (manager.QuestionType == "G")
        {
            footer = dndCanvas.transform.Find("DragDropScreen/Footer/DragDropFooter").gameObject;
        }
        else if (manager.QuestionType == "GC")
        {
            footer = dndFooterCanvas.transform.Find("MultiDragDropFooter/DragDropFooter").gameObject;
        }
        content = footer.transform.Find("ScrollPanel/Content").gameObject;
    }

    void Update()
    {
        //	答えに対する処理
        if (manager.JudgeStatus == true)
        {
            if (manager.QuestionType == "G" || manager.QuestionType == "GC")
            {
                GetComponent<DragPanel>().enabled = false;
            }
        }

        // Any left-button release ends the drag for the moving card. It passes null because
        // OnEndDrag never reads its argument.
        if (Input.GetMouseButtonUp(0))
        {
            if (MovingPanelInstanceID == GetInstanceID())
            {
                OnEndDrag(null);
            }
        }
    }

    /// <summary>
    /// Count DragPanel
    /// </summary>
    public int DragPanelCountOnDropPanel()
    {
        int result = 0;
        for (int i = 0; i < manager.AnswerDropPanelIndexList.Count; i++)
        {
            result += manager.AnswerDropPanelIndexList[i].Count;
        }
        for (int i = 0; i < manager.AnswerDummyDropPanelIndexList.Count; i++)
        {
            result += manager.AnswerDummyDropPanelIndexList[i].Count;
        }

        return result;
    }

    public void OnBeginDrag(PointerEventData data)
    {
        // Another card is already moving. Clearing pointerDrag makes the EventSystem drop this
        // drag, so this card gets no drag events.
        if (MovingPanelInstanceID != null && MovingPanelInstanceID != GetInstanceID())
        {
            data.pointerDrag = null;
            return;
        }

        if (manager.JudgeStatus == false && MovingPanelInstanceID == null)
        {
            // The snapshot is taken before this card's own index is removed, so OnEndDrag can tell
            // whether the number of placed cards changed.
            beginDragPanelOnDropPanelCount = DragPanelCountOnDropPanel();

            MovingPanelInstanceID = GetInstanceID();
            manager.DragPanelFlag = true;
            GetComponent<CanvasGroup>().blocksRaycasts = false;

            // A card placed in a drop panel has that panel as its direct parent, and the parent's
            // tag tells a real drop panel from a dummy one.
            if (transform.parent.gameObject.tag == "DropObject" || transform.parent.gameObject.tag == "DummyDropPanel")
            {
                string currentParentName = transform.parent.gameObject.name;
                string currentIndexName = transform.gameObject.name;
                // Panel and card names both end in a one-based number. For example, parent
                // "DropPanel3" and card "DragPanel5" give answerIndex 2 and dragIndex 4. A name
                // without trailing digits makes int.Parse throw.
                int answerIndex = int.Parse(Regex.Match(currentParentName, "[0-9]+$").Value) - 1;
                int dragIndex = int.Parse(Regex.Match(currentIndexName, "[0-9]+$").Value) - 1;

                //　AnswerIndexListにあるidを取り除く
                if (transform.parent.gameObject.tag == "DropObject")
                {
                    // List.Remove deletes only the first matching entry, so if the same index
                    // appears twice, one copy stays.
                    manager.AnswerDropPanelIndexList[answerIndex].Remove(dragIndex);
                    dragDropAnswerPanel.ScaleDropPanel(answerIndex, false);
                    dragDropAnswerPanel.ChangePanelColor(answerIndex, false);
                }
                else if (transform.parent.gameObject.tag == "DummyDropPanel")
                {
                    manager.AnswerDummyDropPanelIndexList[answerIndex].Remove(dragIndex);
                    dragDropAnswerPanel.ScaleDropPanel(answerIndex, true);
                    dragDropAnswerPanel.ChangePanelColor(answerIndex, true);
                }

                parentTransform = transform.parent;
            }
            else
            {
                parentTransform = transform.parent;
            }

            // １枚Drag中のPanel表示変更
            if (manager.QuestionType == "G")
            {
                // The card is lifted a fixed number of levels, four for "G" and five for "GC", so
                // where it lands depends on where it sat. From the footer in a "G" question it
                // lands on the Footer object above DragDropFooter.
                transform.SetParent(transform.parent.parent.parent.parent);
            }
            else if (manager.QuestionType == "GC")
            {
                transform.SetParent(transform.parent.parent.parent.parent.parent);
            }

            // The size is reset to the default for an image card or a text card, chosen by whether
            // the card's Image child is active.
            gameObject.GetComponent<RectTransform>().sizeDelta = dragDropAnswerPanel.ReturnDragPanelDefaultSize(dragImage.activeSelf);
        }
    }

    public void OnDrag(PointerEventData data)
    {
        if (manager.JudgeStatus == false && MovingPanelInstanceID == GetInstanceID())
        {
            // The pointer's screen position is converted with the main camera and z is zeroed, so
            // the card follows the pointer in the canvas plane.
            Vector3 position2D = Camera.main.ScreenToWorldPoint(data.position);
            position2D.z = 0;
            transform.position = position2D;
        }
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (manager.JudgeStatus == false && MovingPanelInstanceID == GetInstanceID())
        {
            // 　動かしているPanelが元のドラッグパネルかドロップパネルに存在するIDと等しいかの判定
            AnswerJudgement();

            // Delete Original DngDrop Panel And Creat Answer DndDrop Panel
            for (int i = 0; i < manager.DragDropAnswerCount; i++)
            {
                // Every drop panel and dummy panel is rebuilt from its index list after
                // AnswerJudgement has updated the lists and destroyed this card.
                dragDropAnswerPanel.CreateDragPanelPrefabToDropPanel(i);
            }
            for (int i = 0; i < manager.DummyDragDropAnswerCount; i++)
            {
                dragDropAnswerPanel.CreateDragPanelPrefabToDummyDropPanel(i);
            }
            int currentDropPanelCount = DragPanelCountOnDropPanel();

            // Saving happens when DropPanel.OnDrop has set DropFlag, or when the placed total
            // differs from the begin-drag snapshot. For example, dragging a card out of a panel
            // back to the footer lowers the total by one.
            if (manager.DropFlag || beginDragPanelOnDropPanelCount != currentDropPanelCount)
            {
                SaveSetting saveSettings = FindObjectOfType<SaveSetting>();

                //　回答を記録する
                saveSettings.UserAnswerHistorySave();

                //　解答内容を自動保存する
                saveSettings.AutoSave();
            }

            // The flags and the static lock are cleared last, so any card can start the next drag.
            manager.DragPanelFlag = false;
            manager.DropFlag = false;
            MovingPanelInstanceID = null;
        }
    }

    /// <summary>
    /// ドロップパネルとドラッグパネルのidが等しいかを判定する
    /// </summary>
    public void AnswerJudgement()
    {
        //　ドラッグしているパネルのindexを取得する
        Match m = Regex.Match(gameObject.transform.name, "[0-9]+$");
        // The card's one-based name suffix gives its zero-based index, which is stored on the
        // Manager for the footer rebuild below.
        manager.CurrentDragPanelIndex = int.Parse(m.Value) - 1;

        // The index is added only when DropFlag is set and the list holds fewer than
        // DropsLimitPerPanel entries; the panel is rescaled and recoloured either way. A card
        // taken from a panel and dropped nowhere keeps that panel as its parent, so the panel is
        // only rescaled, since the index was already removed at begin drag.
        if (parentTransform.tag == "DropObject")
        {
            int answerIndexListIndex = int.Parse(Regex.Match(parentTransform.name, "[0-9]+$").Value) - 1;
            List<int> answerIndexList = manager.AnswerDropPanelIndexList[answerIndexListIndex];
            if (manager.DropFlag)
            {
                if (answerIndexList.Count < DropsLimitPerPanel)
                {
                    answerIndexList.Add(manager.CurrentDragPanelIndex);
                }
            }
            dragDropAnswerPanel.ScaleDropPanel(answerIndexListIndex, false);
            dragDropAnswerPanel.ChangePanelColor(answerIndexListIndex, false);
        }
        else if (parentTransform.tag == "DummyDropPanel")
        {
            int answerIndexListIndex = int.Parse(Regex.Match(parentTransform.name, "[0-9]+$").Value) - 1;
            List<int> answerIndexList = manager.AnswerDummyDropPanelIndexList[answerIndexListIndex];
            if (manager.DropFlag)
            {
                if (answerIndexList.Count < DropsLimitPerPanel)
                {
                    answerIndexList.Add(manager.CurrentDragPanelIndex);
                }
            }
            dragDropAnswerPanel.ScaleDropPanel(answerIndexListIndex, true);
            dragDropAnswerPanel.ChangePanelColor(answerIndexListIndex, true);
        }

        //DragPanel 再設定
        //DragPanel を破棄
        //Destroyは次のフレームで効果が適用されるため、その後の処理でDestroy指定したオブジェクトをアクセスすると異常な挙動になる可能性が高い。
        gameObject.SetActive(false);
        Destroy(gameObject);

        //ドラッグオブジェクトを全部フッターに出して解いていく
        //どれか動いっている最中にやるとバグる。
        if (manager.IsDraggedMultipleTimes == true)
        {
            // In multiple-drag mode only this card is recreated in the footer, and only while the
            // footer holds fewer cards than DragImageCount; the footer is then sorted. Otherwise
            // the whole footer is rebuilt and the cards already placed are removed from it.
            if (content.transform.childCount < manager.DragImageCount)
            {
                dragDropAnswerPanel.CreateDragPanelPrefabToFooter(manager.CurrentDragPanelIndex);
                dragDropAnswerPanel.DragObjectOnFooterPanelSort();
            }
        }
        else
        {
            dragDropAnswerPanel.DestroyDragPanelPrefabToFooter();
            for (int i = 0; i < manager.DragImageCount; i++)
            {
                dragDropAnswerPanel.CreateDragPanelPrefabToFooter(i);
            }

            dragDropAnswerPanel.DestroyAlreadyDroppedPanel();
        }

        // && binds tighter than ||, so every "G" question is scored, while "GC" questions are
        // scored only when NoJudgeFlag is false.
        if (manager.QuestionType == "G" || manager.QuestionType == "GC" && !manager.NoJudgeFlag)
        {
            for (int i = 0; i < manager.AnswerDropPanelIndexList.Count; i++)
            {
                // Each list is sorted in place before comparing, so placement order does not
                // matter. A panel counts as correct only when it holds exactly the expected
                // indexes: placed [3,1] becomes [1,3] and matches an expected [1,3], but not
                // [1,3,4].
                manager.AnswerDropPanelIndexList[i].Sort();
                if (manager.AnswerDropPanelIndexList[i].SequenceEqual(manager.EachDropPanelIndexesList[i]))
                {
                    manager.JudgementResultList[manager.CurrentQuestionIndex - 1][0][i] = true;
                }
                else
                {
                    manager.JudgementResultList[manager.CurrentQuestionIndex - 1][0][i] = false;
                }
            }

            for (int j = 0; j < manager.AnswerDummyDropPanelIndexList.Count; j++)
            {
                manager.AnswerDummyDropPanelIndexList[j].Sort();
                // A dummy panel counts as correct only when it is empty.
                if (manager.AnswerDummyDropPanelIndexList[j].Count > 0)
                {
                    manager.DummyDropAnswerResultList[manager.CurrentQuestionIndex - 1][0][j] = false;
                }
                else
                {
                    manager.DummyDropAnswerResultList[manager.CurrentQuestionIndex - 1][0][j] = true;
                }
            }
        }
    }

    private void OnDestroy()
    {
        manager = null;
        dragDropAnswerPanel = null;

        content = null;
        dragImage = null;
    }
}
