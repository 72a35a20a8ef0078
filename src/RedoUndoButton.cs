/*
 * Lets the player step backward and forward through the saved answer history of the current
 * question, one entry at a time. The undo and redo buttons are siblings of this object under the
 * same footer. Each frame they are enabled or disabled by comparing the question's history
 * position with the number of saved entries for its answer type. A click picks a handler by button
 * name and question type. Each handler moves the shared history index on the manager by one and
 * reloads that history entry. It then rebuilds that answer type's view and, for most types, judges
 * and saves again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// 記述回答を保存できるように作成した記録機能
public class RedoUndoButton : MonoBehaviour
{
    /// <summary>
    /// Shared game state: the question index, the answer type, the per-question history lists and
    /// history positions, and the judgement results.
    /// </summary>
    private Manager manager;
    /// <summary>
    /// The parent of this object, searched for the buttons by their child names "UndoButton" and
    /// "RedoButton".
    /// </summary>
    private GameObject footer;
    private Button undoButton;
    private Button redoButton;

    /// <summary>
    /// Makes the hide-on-judge step run once per enable, so the buttons are not set inactive again
    /// every frame.
    /// </summary>
    private bool isOnceCalled;

    /// <summary>
    /// Both buttons must exist as direct children of the parent, or the lookups fail here.
    /// </summary>
    void Awake()
    {
        manager = FindObjectOfType<Manager>();
        footer = gameObject.transform.parent.gameObject;
        undoButton = footer.transform.Find("UndoButton").GetComponent<Button>();
        redoButton = footer.transform.Find("RedoButton").GetComponent<Button>();
    }

    void OnDestroy()
    {
        manager = null;
        footer = null;
        undoButton = null;
        redoButton = null;
    }

    void OnEnable()
    {
        // Re-arms the one-time hide each time this component is enabled again.
        isOnceCalled = false;
    }

    void Update()
    {
        // Once judging is on, both buttons are hidden. Nothing in this class shows them again, and
        // the state update below is skipped while judging stays on.
        if (manager.JudgeStatus && !isOnceCalled)
        {
            undoButton.gameObject.SetActive(false);
            redoButton.gameObject.SetActive(false);
            isOnceCalled = true;
        }
        if (!manager.JudgeStatus)
        {
            // CurrentQuestionIndex is treated as one-based, so subtracting one gives the slot in
            // the per-question lists.
            int frontQuestionIndex = manager.CurrentQuestionIndex - 1;
            int currentHistoryIndex = manager.CurrentHistoryIndex[frontQuestionIndex];
            int eachQuestionTypeHistoryCount = EachQuestionTypeHistoryCount(frontQuestionIndex);

            // Undo is possible only above entry 0, which is the starting state stored before any
            // answer.
            if (currentHistoryIndex > 0)
            {
                undoButton.interactable = true;
            }
            else
            {
                undoButton.interactable = false;
            }

            // Redo is possible while saved answers lie past the current position. For example,
            // with 3 saved answers (a history of 4 entries counting the start) and a position of
            // 3, the count equals the position and redo is disabled. For an unknown type the count
            // is 0, so redo stays off.
            if (eachQuestionTypeHistoryCount > currentHistoryIndex)
            {
                redoButton.interactable = true;
            }
            else
            {
                redoButton.interactable = false;
            }
        }
    }

    /// <summary>
    /// buttonName must be exactly "RedoButton" or "UndoButton". Any other name, or a type outside
    /// G/GC, D/DC, F/FC, E/EC and H, does nothing.
    /// </summary>
    public void OnClick(string buttonName)
    {
        // Same one-based to zero-based conversion as in Update; each handler receives this slot.
        int frontQuestionIndex = manager.CurrentQuestionIndex - 1;

        if (buttonName == "RedoButton")
        {
            if (manager.QuestionType == "G" || manager.QuestionType == "GC")
            {
                DragDropRedoProcess(frontQuestionIndex);
                return;
            }
            if (manager.QuestionType == "D" || manager.QuestionType == "DC")
            {
                MarkerRedoProcess(frontQuestionIndex);
                return;
            }
            if (manager.QuestionType == "F" || manager.QuestionType == "FC")
            {
                FreelineRedoProcess(frontQuestionIndex);
                return;
            }
            if (manager.QuestionType == "E" || manager.QuestionType == "EC")
            {
                TapRedoProcess(frontQuestionIndex);
                return;
            }
            if (manager.QuestionType == "H")
            {
                ConnectRedoProcess(frontQuestionIndex);
                return;
            }
        }
        else if (buttonName == "UndoButton")
        {
            if (manager.QuestionType == "G" || manager.QuestionType == "GC")
            {
                DragDropUndoProcess(frontQuestionIndex);
                return;
            }
            if (manager.QuestionType == "D" || manager.QuestionType == "DC")
            {
                MarkerUndoProcess(frontQuestionIndex);
                return;
            }
            if (manager.QuestionType == "F" || manager.QuestionType == "FC")
            {
                FreelineUndoProcess(frontQuestionIndex);
                return;
            }
            if (manager.QuestionType == "E" || manager.QuestionType == "EC")
            {
                TapUndoProcess(frontQuestionIndex);
                return;
            }
            if (manager.QuestionType == "H")
            {
                ConnectUndoProcess(frontQuestionIndex);
                return;
            }
        }
    }

    /// <summary>
    /// Redo for drag-and-drop answers. It advances the position, reloads the stored answer,
    /// rebuilds every drop panel and the footer, re-judges and auto-saves.
    /// </summary>
    void DragDropRedoProcess(int questionIndex)
    {
        // 始め、直前に回答した状態ではないとき
        // -1する理由：EachDragDropUserAnswerHistories[questionIndex].Countは初期値を含む
        if (manager.EachDragDropUserAnswerHistories[questionIndex].Count - 1 > manager.CurrentHistoryIndex[questionIndex])
        {
            // The save component and the panel component are looked up on every click, not cached.
            SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
            DragDropAnswerPanel dragDropAnswerPanel = FindObjectOfType<DragDropAnswerPanel>();

            // インデックスを一つ進める
            manager.CurrentHistoryIndex[questionIndex]++;

            // 保存している回答データをロード
            saveSetting.UserAnswerHistoryLoad();

            // Rebuilds each real drop panel from the reloaded data: it places the dragged prefab,
            // then scales and colours the panel.
            for (int i = 0; i < manager.DragDropAnswerCount; i++)
            {
                dragDropAnswerPanel.CreateDragPanelPrefabToDropPanel(i);
                dragDropAnswerPanel.ScaleDropPanel(i);
                dragDropAnswerPanel.ChangePanelColor(i);
            }
            // The same rebuild for dummy drop panels; the true argument selects the dummy variant
            // of scaling and colouring.
            for (int i = 0; i < manager.DummyDragDropAnswerCount; i++)
            {
                dragDropAnswerPanel.CreateDragPanelPrefabToDummyDropPanel(i);
                dragDropAnswerPanel.ScaleDropPanel(i, true);
                dragDropAnswerPanel.ChangePanelColor(i, true);
            }
            // When a drag panel may be used only once, the footer is rebuilt from scratch. Panels
            // already placed in a drop panel are then removed from it, so each image appears in
            // one place only.
            if (!manager.IsDraggedMultipleTimes)
            {
                // ドラッグパネルをフッターに保存してドロップパネルから消す
                dragDropAnswerPanel.DestroyDragPanelPrefabToFooter();
                for (int i = 0; i < manager.DragImageCount; i++)
                {
                    dragDropAnswerPanel.CreateDragPanelPrefabToFooter(i);
                }
                dragDropAnswerPanel.DestroyAlreadyDroppedPanel();
            }

            // Judging runs for G always and for GC only when NoJudgeFlag is false.
            if (manager.QuestionType == "G" || (manager.QuestionType == "GC" && !manager.NoJudgeFlag))
            {
                for (int i = 0; i < manager.AnswerDropPanelIndexList.Count; i++)
                {
                    // Sorts the player's drop indexes in place, so they can be compared with the
                    // expected list in order. For example, a placed answer of [3,1] becomes [1,3]
                    // and is judged correct against [1,3]. This changes the manager's list itself.
                    manager.AnswerDropPanelIndexList[i].Sort();
                    if (manager.AnswerDropPanelIndexList[i].SequenceEqual(manager.EachDropPanelIndexesList[i]))
                    {
                        // Each result is written to slot 0 of this question's results, one flag
                        // per answer group i.
                        manager.JudgementResultList[questionIndex][0][i] = true;
                    }
                    else
                    {
                        manager.JudgementResultList[questionIndex][0][i] = false;
                    }
                }
            }
            // Persists the reloaded and re-judged state.
            saveSetting.AutoSave();
        }
    }

    /// <summary>
    /// Redo for marker answers. After reloading, it recreates the marker input objects, refills
    /// them, re-judges when allowed and runs the full save sequence.
    /// </summary>
    void MarkerRedoProcess(int questionIndex)
    {
        // 始め、直前に回答した状態ではないとき
        // -1する理由：EachMarkerUserAnswerHistories[questionIndex].Countは初期値を含む
        if (manager.EachMarkerUserAnswerHistories[questionIndex].Count - 1 > manager.CurrentHistoryIndex[questionIndex])
        {
            SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
            MarkerController markerController = FindObjectOfType<MarkerController>();

            // インデックスを一つ進める
            manager.CurrentHistoryIndex[questionIndex]++;

            // 保存している回答データをオブジェクトに反映
            saveSetting.UserAnswerHistoryLoad();
            // Destroying before creating keeps the previous entry's input objects from staying on
            // screen next to the new ones.
            markerController.DestroyMarkerInputPrefab();
            markerController.CreateMarkerInputPrefab();
            markerController.InithializeMarkerInputFieldValue();
            markerController.SetMarkerInputField();

            // Judging is gated the same way as drag-drop: always for D, and for DC only without
            // NoJudgeFlag.
            if (manager.QuestionType == "D" || (manager.QuestionType == "DC" && !manager.NoJudgeFlag))
            {
                markerController.Judge();
            }
            markerController.FixScrollPosition();

            // 変更したデータの保存
            saveSetting.EachQuestionTypeUserAnswerDataSave();
            saveSetting.EvalueationAxesPointsCalc();
            saveSetting.SetUserAnswerResult();
            saveSetting.UserAnswerStatusJudge();
            saveSetting.UserSelfGradeStatusUpdate();
            saveSetting.SetEssayCharacterLimitOverNumberList();
            saveSetting.SetCreatedAtSaveData();
            saveSetting.JsonSave();
        }
    }

    /// <summary>
    /// Undo for marker answers: the mirror of MarkerRedoProcess, run when the position is above the
    /// starting entry.
    /// </summary>
    void MarkerUndoProcess(int questionIndex)
    {
        if (manager.CurrentHistoryIndex[questionIndex] > 0)
        {
            // インデックスを一つ戻す（リドゥの場合は一つ進める）
            manager.CurrentHistoryIndex[questionIndex]--;

            // 保存している回答データをオブジェクトに反映
            SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
            saveSetting.UserAnswerHistoryLoad();

            MarkerController markerController = FindObjectOfType<MarkerController>();
            markerController.DestroyMarkerInputPrefab();
            markerController.CreateMarkerInputPrefab();
            markerController.InithializeMarkerInputFieldValue();
            markerController.SetMarkerInputField();

            if (manager.QuestionType == "D" || (manager.QuestionType == "DC" && !manager.NoJudgeFlag))
            {
                markerController.Judge();
            }
            markerController.FixScrollPosition();

            // 評価軸データの変更・保存
            saveSetting.EvalueationAxesPointsCalc();
            saveSetting.SetUserAnswerResult();

            // 回答状況のデータの変更・保存
            saveSetting.EachQuestionTypeUserAnswerDataSave();
            saveSetting.UserAnswerStatusJudge();

            // 自己採点状況のデータの変更・保存
            saveSetting.UserSelfGradeStatusUpdate();

            // 記述文字数超過状況のデータの変更・保存
            saveSetting.SetEssayCharacterLimitOverNumberList();

            saveSetting.SetCreatedAtSaveData();
            saveSetting.JsonSave();
        }
    }

    /// <summary>
    /// Undo for drag-and-drop answers: the same rebuild, judge and auto-save steps as
    /// DragDropRedoProcess, after stepping the position back.
    /// </summary>
    void DragDropUndoProcess(int questionIndex)
    {
        if (manager.CurrentHistoryIndex[questionIndex] > 0)
        {
            // インデックスを一つ戻す（リドゥの場合は一つ進める）
            manager.CurrentHistoryIndex[questionIndex]--;

            // 保存している回答データをロード
            SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
            saveSetting.UserAnswerHistoryLoad();

            DragDropAnswerPanel dragDropAnswerPanel = FindObjectOfType<DragDropAnswerPanel>();
            for (int i = 0; i < manager.DragDropAnswerCount; i++)
            {
                dragDropAnswerPanel.CreateDragPanelPrefabToDropPanel(i);
                dragDropAnswerPanel.ScaleDropPanel(i);
                dragDropAnswerPanel.ChangePanelColor(i);
            }
            for (int i = 0; i < manager.DummyDragDropAnswerCount; i++)
            {
                dragDropAnswerPanel.CreateDragPanelPrefabToDummyDropPanel(i);
                dragDropAnswerPanel.ScaleDropPanel(i, true);
                dragDropAnswerPanel.ChangePanelColor(i, true);
            }
            // Same once-only footer rebuild as in redo.
            if (!manager.IsDraggedMultipleTimes)
            {
                // ドラッグパネルをフッターに保存してドロップパネルから消す
                dragDropAnswerPanel.DestroyDragPanelPrefabToFooter();
                for (int i = 0; i < manager.DragImageCount; i++)
                {
                    dragDropAnswerPanel.CreateDragPanelPrefabToFooter(i);
                }
                dragDropAnswerPanel.DestroyAlreadyDroppedPanel();
            }

            if (manager.QuestionType == "G" || (manager.QuestionType == "GC" && !manager.NoJudgeFlag))
            {
                for (int i = 0; i < manager.AnswerDropPanelIndexList.Count; i++)
                {
                    // Sorts the manager's list in place before comparing, exactly as in redo.
                    manager.AnswerDropPanelIndexList[i].Sort();
                    if (manager.AnswerDropPanelIndexList[i].SequenceEqual(manager.EachDropPanelIndexesList[i]))
                    {
                        manager.JudgementResultList[questionIndex][0][i] = true;
                    }
                    else
                    {
                        manager.JudgementResultList[questionIndex][0][i] = false;
                    }
                }
            }
            saveSetting.AutoSave();
        }
    }

    /// <summary>
    /// Redo for free-line answers. It clears this question's judgement flags, advances the
    /// position, reloads, redraws the lines and re-judges each field unless self-grading is on.
    /// </summary>
    void FreelineRedoProcess(int questionIndex)
    {
        // 始め、直前に回答した状態ではないとき
        // -1する理由：EachFreelineUserAnswerHistories[questionIndexe].Countは初期値を含む
        if (manager.EachFreelineUserAnswerHistories[questionIndex].Count - 1 > manager.CurrentHistoryIndex[questionIndex])
        {
            // インデックスを一つ戻す（リドゥの場合は一つ進める）
            for (int i = 0; i < manager.FreelineAnswerFieldCount; i++)
            {
                // Clearing every field's flag to false first means a field left unjudged
                // (self-grading, or FC with NoJudgeFlag) stays false and keeps no stale result.
                manager.JudgementResultList[questionIndex][0][i] = false;
            }
            SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
            FreelineAnswerJudge freelineAnswerJudge = FindObjectOfType<FreelineAnswerJudge>();
            DrawingLine drawingLine = FindObjectOfType<DrawingLine>();
            manager.CurrentHistoryIndex[questionIndex]++;

            // 保存している回答データをオブジェクトに反映
            saveSetting.UserAnswerHistoryLoad();

            // Removes the drawn line objects before drawing the reloaded answer, so lines from two
            // history entries never mix.
            drawingLine.DestoryFreelineObjects();
            drawingLine.SetFreelineUserAnswerLine();

            for (int i = 0; i < manager.FreelineAnswerFieldCount; i++)
            {
                // The two conditions cannot both hold for the same type, so each field is judged
                // at most once.
                if (!manager.FreelineSelfGradeFlag && manager.QuestionType == "F")
                {
                    freelineAnswerJudge.AnswerJudge(i);
                }
                if (!manager.FreelineSelfGradeFlag && manager.QuestionType == "FC" && !manager.NoJudgeFlag)
                {
                    freelineAnswerJudge.AnswerJudge(i);
                }
            }
            saveSetting.AutoSave();
        }
    }

    /// <summary>
    /// Undo for free-line answers, the mirror of the redo handler. Here the position is decremented
    /// before the flags are cleared; the clearing does not read the position.
    /// </summary>
    void FreelineUndoProcess(int questionIndex)
    {
        if (manager.CurrentHistoryIndex[questionIndex] > 0)
        {
            // インデックスを一つ戻す（リドゥの場合は一つ進める）
            manager.CurrentHistoryIndex[questionIndex]--;
            for (int i = 0; i < manager.FreelineAnswerFieldCount; i++)
            {
                manager.JudgementResultList[questionIndex][0][i] = false;
            }
            SaveSetting saveSetting = FindObjectOfType<SaveSetting>();

            // 保存している回答データをオブジェクトに反映
            saveSetting.UserAnswerHistoryLoad();

            FreelineAnswerJudge freelineAnswerJudge = FindObjectOfType<FreelineAnswerJudge>();
            DrawingLine drawingLine = FindObjectOfType<DrawingLine>();
            drawingLine.DestoryFreelineObjects();
            drawingLine.SetFreelineUserAnswerLine();

            for (int i = 0; i < manager.FreelineAnswerFieldCount; i++)
            {
                if (!manager.FreelineSelfGradeFlag && manager.QuestionType == "F")
                {
                    freelineAnswerJudge.AnswerJudge(i);
                }
                if (!manager.FreelineSelfGradeFlag && manager.QuestionType == "FC" && !manager.NoJudgeFlag)
                {
                    freelineAnswerJudge.AnswerJudge(i);
                }
            }
            saveSetting.AutoSave();
        }
    }

    /// <summary>
    /// Redo for tap answers. It reloads and redraws the tap objects only; no judging or save call
    /// is made here.
    /// </summary>
    void TapRedoProcess(int questionIndex)
    {
        // 始め、直前に回答した状態ではないとき
        // -1する理由：EachTapUserAnswerHistories[questionIndex].Countは初期値を含む
        if (manager.EachTapUserAnswerHistories[questionIndex].Count - 1 > manager.CurrentHistoryIndex[questionIndex])
        {
            SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
            TapController tapController = FindObjectOfType<TapController>();

            // インデックスを一つ戻す（リドゥの場合は一つ進める）
            manager.CurrentHistoryIndex[questionIndex]++;

            // 保存している回答データをオブジェクトに反映
            saveSetting.UserAnswerHistoryLoad();

            // Old tap objects are removed before the reloaded answer is placed.
            tapController.DestroyTapObject();
            tapController.SetUserAnswer();
        }
    }

    /// <summary>
    /// Undo for tap answers: steps back and redraws without judging or saving.
    /// </summary>
    void TapUndoProcess(int questionIndex)
    {
        if (manager.CurrentHistoryIndex[questionIndex] > 0)
        {
            // インデックスを一つ戻す（リドゥの場合は一つ進める）
            manager.CurrentHistoryIndex[questionIndex]--;

            // 保存している回答データをオブジェクトに反映
            SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
            saveSetting.UserAnswerHistoryLoad();

            TapController tapController = FindObjectOfType<TapController>();
            tapController.DestroyTapObject();
            tapController.SetUserAnswer();
        }
    }

    /// <summary>
    /// Redo for connect-line answers. The history length is taken from the "top" history list.
    /// After reloading, the answer area is rebuilt and judged again, with no save call.
    /// </summary>
    void ConnectRedoProcess(int questionIndex)
    {
        // 始め、直前に回答した状態ではないとき
        // -1する理由：EachConnectTopUserAnswerHistories[questionIndex].Countは初期値を含む
        if (manager.EachConnectTopUserAnswerHistories[questionIndex].Count - 1 > manager.CurrentHistoryIndex[questionIndex])
        {
            SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
            ConnectLineScreen connectLineScreen = FindObjectOfType<ConnectLineScreen>();
            ConnectLineAnswerJudge connectLineAnswerJudge = FindObjectOfType<ConnectLineAnswerJudge>();

            // インデックスを一つ戻す（リドゥの場合は一つ進める）
            manager.CurrentHistoryIndex[questionIndex]++;

            // 保存している回答データをオブジェクトに反映
            saveSetting.UserAnswerHistoryLoad();

            connectLineScreen.SetConnectLineAnswerArea();
            connectLineAnswerJudge.AnswerJudge();
        }
    }

    /// <summary>
    /// Undo for connect-line answers: steps back, rebuilds the answer area and re-judges without
    /// saving.
    /// </summary>
    void ConnectUndoProcess(int questionIndex)
    {
        if (manager.CurrentHistoryIndex[questionIndex] > 0)
        {
            // インデックスを一つ戻す（リドゥの場合は一つ進める）
            manager.CurrentHistoryIndex[questionIndex]--;

            // 保存している回答データをオブジェクトに反映
            SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
            saveSetting.UserAnswerHistoryLoad();

            ConnectLineScreen connectLineScreen = FindObjectOfType<ConnectLineScreen>();
            ConnectLineAnswerJudge connectLineAnswerJudge = FindObjectOfType<ConnectLineAnswerJudge>();
            connectLineScreen.SetConnectLineAnswerArea();
            connectLineAnswerJudge.AnswerJudge();
        }
    }

    /** 記述回答種別ごとの回答履歴数を返すメソッド */
    int EachQuestionTypeHistoryCount(int questionIndex)
    {
        // Stays 0 for any unlisted type, which leaves redo disabled in Update.
        int eachHistoryCount = 0;

        if (manager.QuestionType == "G" || manager.QuestionType == "GC")
        {
            // Each branch subtracts one because the history list also holds the starting state. A
            // list of 4 entries gives 3 redoable answers.
            eachHistoryCount = manager.EachDragDropUserAnswerHistories[questionIndex].Count - 1;
        }
        else if (manager.QuestionType == "D" || manager.QuestionType == "DC")
        {
            eachHistoryCount = manager.EachMarkerUserAnswerHistories[questionIndex].Count - 1;
        }
        else if (manager.QuestionType == "F" || manager.QuestionType == "FC")
        {
            eachHistoryCount = manager.EachFreelineUserAnswerHistories[questionIndex].Count - 1;
        }
        else if (manager.QuestionType == "E" || manager.QuestionType == "EC")
        {
            eachHistoryCount = manager.EachTapUserAnswerHistories[questionIndex].Count - 1;
        }
        else if (manager.QuestionType == "H")
        {
            eachHistoryCount = manager.EachConnectTopUserAnswerHistories[questionIndex].Count - 1;
        }

        return eachHistoryCount;
    }
}
