/*
 * Builds and runs a matching screen where the player joins buttons in a top row to buttons in a
 * bottom row with drawn lines. Each time the screen is enabled it rebuilds both rows from the
 * shared Manager, showing an image or fallback text on each button, and seeds the answer lists;
 * for question type "H", a few frames later it redraws the saved answer for the current question.
 * Clicks go through a select-then-pair flow that edits Manager's answer lists, recolors endpoints
 * through ChangeEndpoint and ChangeBody, and redraws lines with DrawLine. Whenever a pair is
 * formed, it asks ConnectLineAnswerJudge to judge and SaveSetting to save. In preview or judge
 * mode it shows model answers, and while judging it locks the buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ConnectLineScreen : MonoBehaviour
{
    /// <summary>
    /// Holds the shared state for this screen: the panel layout (ConnectLineRowType,
    /// ConnectLinePanelCount), the current answer lists, the pending top and bottom selections, and
    /// the button dictionaries keyed by 1-based index.
    /// </summary>
    private Manager manager;
    private Controller controller;
    private GameObject connectLineRow;
    private GameObject connectLineTopRow;
    private GameObject connectLineBottomRow;
    private GameObject connectLineModelAnswers;
    /// <summary>
    /// Cleared in SetConnectLineAnswerArea and set once Update has called SetUserAnswer, so the
    /// restore runs once per setup.
    /// </summary>
    private bool isCalled;
    private ConnectLineAnswerJudge connectLineAnswerJudge;
    private GameObject pencilFooter;
    private Jaltalia.ColorCodeConverter colorCodeConverter;
    /// <summary>
    /// True only until the first OnEnable, so the pencil footer lookup in ConnectLineStart runs
    /// once for this component.
    /// </summary>
    private bool isStart = true;
    /// <summary>
    /// Endpoint transforms keyed by (row type: 0 top, 1 bottom; 1-based button index). CreateButton
    /// overwrites entries key by key and the map is never cleared, so ChangeEndpoint and ChangeBody
    /// check for missing or destroyed entries.
    /// </summary>
    private Dictionary<(int rowType, int index), Transform> endpoints = new();
    /// <summary>
    /// Last top (or bottom) button clicked while no partner was selected, with 0 meaning none; it
    /// is used to un-highlight that earlier button when a different button in the same row is
    /// clicked.
    /// </summary>
    private int preTopRowValue;
    private int preBottomRowValue;
    /// <summary>
    /// Update frame counter, reset for each question; SetUserAnswer runs once it reaches
    /// TIME_LIMIT. Example: after a reset, the first two Updates raise it to 1 and 2, and the third
    /// Update makes the call.
    /// </summary>
    private int timeCnt;
    private const int TIME_LIMIT = 2;
    private GameObject instructionPanel;
    /// <summary>
    /// Total length in world units that ChangeLineLength removes from each line, split evenly
    /// between the two ends.
    /// </summary>
    private const float LINE_GAP = 0.15f;
    /// <summary>
    /// Added to the y of both line points after they are converted into the top button's local
    /// space.
    /// </summary>
    private const float LINE_POSITION_SHIFT = 130f;
    private const string GreenCode = "#4F8B54";
    private const string BlueCode = "#007FFF";
    private void Awake()
    {
        // Looked up once here; the other methods use these three objects without null checks.
        manager = FindObjectOfType<Manager>();
        controller = FindObjectOfType<Controller>();
        connectLineAnswerJudge = FindObjectOfType<ConnectLineAnswerJudge>();
        colorCodeConverter = new Jaltalia.ColorCodeConverter();
    }
    private void ConnectLineStart()
    {
        // Runs from OnEnable before SetConnectLineAnswerArea, so pencilFooter is already set when
        // that method calls ShowJudgementResult.
        pencilFooter = GameObject.Find("PencilFooterCanvas").transform.Find("PencilFooter").gameObject;
        isStart = false;
    }
    // 次の問題に移行したとき
    private void OnEnable()
    {
        if (isStart == true)
        {
            ConnectLineStart();
        }
        // Passing true makes SetConnectLineAnswerArea destroy and recreate every button and start
        // new button dictionaries for the question now shown.
        SetConnectLineAnswerArea(true);
    }

    void OnDestroy()
    {
        manager = null;
        controller = null;
        connectLineRow = null;
        connectLineTopRow = null;
        connectLineBottomRow = null;
        connectLineModelAnswers = null;
        connectLineAnswerJudge = null;
        pencilFooter = null;
        colorCodeConverter = null;
        endpoints = null;
        instructionPanel = null;

    }
    public void SetConnectLineAnswerArea(bool isOnEnable = false)
    {
        if (isOnEnable == true)
        {
            // The dictionaries start empty for the buttons created below, dropping the buttons of
            // the previous question.
            manager.TopRowButtons = new ();
            manager.BottomRowButtons = new ();
        }
        // Restarts the frame delay before Update restores the saved answer.
        timeCnt = 0;
        connectLineRow = gameObject.transform.Find("ConnectLineRow").gameObject;
        // Row
        connectLineTopRow = connectLineRow.transform.Find("ConnectLineTopRow").gameObject;
        connectLineBottomRow = connectLineRow.transform.Find("ConnectLineBottomRow").gameObject;

        // Model
        connectLineModelAnswers = gameObject.transform.Find("ConnectLineModelAnswers").gameObject;
        connectLineModelAnswers.SetActive(false);
        //注意書きのパネル
        instructionPanel = gameObject.transform.Find("InstructionPanel").gameObject;
        // The instruction panel is hidden while results are being judged.
        instructionPanel.SetActive(!manager.JudgeStatus);

        // 上行・下行のボタンを生成
        SetPanelButton(isOnEnable);
        InitConnectLineTopBottomRow(); // 必要に応じて上下行を初期化(回答を保存)

        // 〇が選択されているか（A,Bどちらのボタンが選択されているかの値を持たせるもの）
        manager.SelectedTopRowValue = 0;
        manager.SelectedBottomRowValue = 0;

        // 直前にクリックされたボタンの値を持たせる用の変数
        preTopRowValue = 0;
        preBottomRowValue = 0;

        // Lets Update run SetUserAnswer again for this setup.
        isCalled = false;

        // プレビュー回答表示フラグがONの時は模範解答を表示
        if (manager.PreviewAnswerDisplayFlag == true || manager.JudgeStatus == true)
        {
            // Only type "H" questions show model answers and hide the pencil panels here; the
            // JudgeStatus block below shows model answers for every question type.
            if (manager.QuestionType == "H")
            {

                connectLineModelAnswers.SetActive(true);
                ShowJudgementResult();
            }
        }
        // JudgeStatus（判定表示）の時も模範解答をだす
        if (manager.JudgeStatus == true && manager.QuestionType == "H")
        {
            connectLineModelAnswers.SetActive(true);
        }

        // With the Button components disabled, the click handlers cannot change the answers while
        // results are displayed.
        if (manager.JudgeStatus == true) //解答を変更できないようにする
        {
            foreach (Transform child in connectLineTopRow.transform)
            {
                child.GetComponent<Button>().enabled = false;
            }
            foreach (Transform child in connectLineBottomRow.transform)
            {
                child.GetComponent<Button>().enabled = false;
            }

            connectLineModelAnswers.SetActive(true); //判定結果出たときも模範解答を表示
        }
    }

    /// <summary>
    /// 上行・下行に合わせてユーザの初期回答を作成
    /// </summary>
    public void InitConnectLineTopBottomRow()
    {
        // Seeds the lists only when both are empty, so answers already held survive re-enabling.
        // Top entries get their 1-based position and bottom entries get 0 (unconnected), so the
        // bottom entry at position i holds the bottom index linked to top button i+1. Example: row
        // types [0,1,0,1] give top [1,2] and bottom [0,0].
        if (manager.ConnectLineUserAnswersTopRow.Count == 0 && manager.ConnectLineUserAnswersBottomRow.Count == 0)
        {
            int k = 0; // 下行ループで値が必要なのでループ外で宣言
            for (int i = 0; i < manager.ConnectLinePanelCount; i++)
            {
                if (manager.ConnectLineRowType[i] == 0) // 0ならば上行
                {
                    manager.ConnectLineUserAnswersTopRow.Add(k + 1);
                    k++;
                }
                if (manager.ConnectLineRowType[i] == 1) // 1ならば下行
                {
                    manager.ConnectLineUserAnswersBottomRow.Add(0); // 初期化を0で行う
                }
            }

        }
    }
    void Update()
    {
        // Only type "H" questions restore saved lines; for other types the counter never advances.
        if (manager.QuestionType == "H")
        {
            if (timeCnt >= TIME_LIMIT && isCalled == false)
            {
                SetUserAnswer();
                isCalled = true;
            }
            else
            {
                timeCnt += 1;
            }
        }
    }

    /// <summary>
    /// Walks ConnectLineRowType and numbers the panels of each row separately from 1, looking up
    /// each panel's image by its 0-based position within that row. Buttons are created only when
    /// isOnEnable is true; otherwise the walk changes nothing. Example: row types [0,1,0,1] give
    /// top buttons 1 and 2 (image keys 0 and 1) and bottom buttons 1 and 2.
    /// </summary>
    public void SetPanelButton(bool isOnEnable)
    {
        // ボタンを追加する
        int currentQidx = manager.CurrentQuestionIndex - 1;
        if (isOnEnable) // onEnable だったら既存のボタンを削除
        {
            // Destroy takes effect at the end of the frame, so the children keep their positions
            // while these loops run, and the buttons created afterwards are not touched.
            for (int i = 0; i < connectLineTopRow.transform.childCount; i++)
            {
                Destroy(connectLineTopRow.transform.GetChild(i).gameObject);
            }
            for (int i = 0; i < connectLineBottomRow.transform.childCount; i++)
            {
                Destroy(connectLineBottomRow.transform.GetChild(i).gameObject);
            }
        }
        int idx = 0, bottomCnt = 0;
        for (int i = 0; i < manager.ConnectLinePanelCount; i++)
        {
            int rowType = manager.ConnectLineRowType[i];
            if (rowType == 0)
            {
                string imgId = GetConnectLineImageId(rowType, currentQidx, idx);
                if (isOnEnable)
                {
                    // 上行の時はtopの列に足す
                    CreateButton(connectLineTopRow, idx + 1, rowType, imgId);
                }
                idx++;
            }
            if (rowType == 1)
            {
                string imgId = GetConnectLineImageId(rowType, currentQidx, bottomCnt);
                if (isOnEnable)
                {
                    CreateButton(connectLineBottomRow, bottomCnt + 1, rowType, imgId);
                }
                bottomCnt++;
            }

        }
    }

    // 指定された行の index が参照すべき画像IDを返す
    private string GetConnectLineImageId(int rowType, int currentQidx, int index)
    {
        // Returns an empty string when either the question or the position is missing, which
        // CreateButton treats as having no image.
        string retval = "";
        if (rowType == 0)
        {
            if (manager.ConnectLineUpperImageIds.ContainsKey(currentQidx) &&
                manager.ConnectLineUpperImageIds[currentQidx].ContainsKey(index))
            {
                retval = manager.ConnectLineUpperImageIds[currentQidx][index];
            }
        }
        else if (rowType == 1)
        {
            if (manager.ConnectLineLowerImageIds.ContainsKey(currentQidx) &&
                manager.ConnectLineLowerImageIds[currentQidx].ContainsKey(index))
            {
                retval = manager.ConnectLineLowerImageIds[currentQidx][index];
            }
        }

        return retval;
    }
    /// <summary>
    /// ボタンを作成する処理
    /// </summary>
    /// <param name="row">行が上か下か</param>
    /// <param name="index">画像のindex番号</param>
    /// <param name="rowType">上の行か下の行かの判定（0：上の行・1：下の行）</param>
    public void CreateButton(GameObject row, int index, int rowType, string imgId)
    {
        // ボタン本体を生成してイベントを追加
        GameObject answerControlButton = controller.CreateGameObject(row.transform, "ConnectLineButton", false);

        // 端点参照を登録
        Transform endpointTr = InitializeEndpoint(answerControlButton.transform, rowType);
        // Keys use the 1-based index, matching the values stored in the answer lists and passed to
        // ChangeEndpoint.
        endpoints[(rowType, index)] = endpointTr;

        // Clears the runtime listeners before binding this button's own index; each call has its
        // own copy of index, so each lambda keeps its button's value.
        answerControlButton.GetComponent<Button>().onClick.RemoveAllListeners();

        if (rowType == 0)// 上の行のとき
        {
            answerControlButton.GetComponent<Button>().onClick.AddListener(() => ClickTowRowButton(index));
        }
        if (rowType == 1)// 下の行のとき
        {
            answerControlButton.GetComponent<Button>().onClick.AddListener(() => ClickBottomRowButton(index));
        }

        // 画像ロード用オブジェクト解決
        GameObject imgObj = answerControlButton.transform.Find("Body/ImageLayout/Image").gameObject;
        LoadImageHandler imgHandler = imgObj.GetComponent<LoadImageHandler>();
        imgHandler.Init();
        AspectRatioFitter aspectRatio = imgObj.GetComponent<AspectRatioFitter>();

        // ボタンの中の「Text」オブジェクト参照を取得する
        Transform textTransform = answerControlButton.transform.Find("Body/Text");

        // 画像パスを確定して存在確認する（存在する場合のみAddする）
        if (!string.IsNullOrEmpty(imgId) && manager.AllImageUrls.ContainsKey(imgId) && !string.IsNullOrEmpty(manager.AllImageUrls[imgId]))
        {
            // An image is loaded only when an id is given, the id maps to a non-empty URL and the
            // file exists under the image path; every other case falls back to SetText.
            string path = Jaltalia.JaltaliaPath.ImagePath() + manager.AllImageUrls[imgId];
            if (Jaltalia.ImageReader.Exists(path))
            {
                // 画像を追加し、表示してから読み込み
                imgHandler.Add(path);
                imgHandler.Active(true);
                imgHandler.Loading();
            }
            else
            {
                // 画像が存在しないときはテキストを設定して読み込まない
                SetText(textTransform, rowType, index);
            }
        }
        else
        {
            // 画像が無いときはテキストを設定
            SetText(textTransform, rowType, index);
        }
        // ボタンのgameObjectに名前をつけ、リストにボタンのgameObjectを格納
        answerControlButton.name = $"ConnectLineButton{index}";

        // Registering an index a second time replaces the earlier button, so each dictionary holds
        // the latest button per index.
        if (rowType == 0)
        {
            if (!manager.TopRowButtons.ContainsKey(index))
            {
                manager.TopRowButtons.Add(index, answerControlButton);
            }
            else { manager.TopRowButtons[index] = answerControlButton; }

        }
        if (rowType == 1)
        {
            if (!manager.BottomRowButtons.ContainsKey(index))
            {
                manager.BottomRowButtons.Add(index, answerControlButton);
            }
            else { manager.BottomRowButtons[index] = answerControlButton; }

        }

        // A top button keeps its lower anchor, which carries the LineRenderer used by DrawLine. A
        // bottom button keeps its upper anchor, which DrawLine uses as the far end of the line.
        if (rowType == 0)
        {
            answerControlButton.transform.Find("UserAnswerTopObject").gameObject.SetActive(false);
            answerControlButton.transform.Find("UserAnswerBottomObject").gameObject.SetActive(true);
        }
        if (rowType == 1)
        {
            answerControlButton.transform.Find("UserAnswerTopObject").gameObject.SetActive(true);
            answerControlButton.transform.Find("UserAnswerBottomObject").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The text maps are 0-based and button indices are 1-based, hence index - 1; a missing entry
    /// leaves the label empty. Hiding ImageLayout here is what later makes ChangeBody treat the
    /// button as text-only and recolor its body instead of its outline.
    /// </summary>
    private void SetText(Transform textTransform, int rowType, int index)
    {
        string textValue = "";
        if (rowType == 0 && manager.ConnectLineUpperTexts.ContainsKey(index - 1))
        {
            textValue = manager.ConnectLineUpperTexts[index - 1];
        }
        else if (rowType == 1 && manager.ConnectLineLowerTexts.ContainsKey(index - 1))
        {
            textValue = manager.ConnectLineLowerTexts[index - 1];
        }
        textTransform.GetComponent<Text>().text = textValue;

        // テキストのみのときのUI設定
        // Text の親を取得
        Transform bodyTransform = textTransform.parent;

        // 画像レイアウトを非表示
        bodyTransform.Find("ImageLayout").gameObject.SetActive(false);

        // アウトラインを無効化
        bodyTransform.GetComponent<Outline>().enabled = false;

        // Image の色を指定
        bodyTransform.GetComponent<Image>().color = colorCodeConverter.GetColor(GreenCode);

        // RectTransform の Size を設定
        bodyTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(230, 80);
    }
    /// <summary>
    /// Keeps one endpoint per button: TopEndpoint for top-row buttons and BottomEndpoint for
    /// bottom-row buttons. The other endpoint is hidden, and the kept one is returned for the
    /// endpoints map.
    /// </summary>
    private Transform InitializeEndpoint(Transform buttonTransform, int rowType)
    {
        Transform topEndpoint = buttonTransform.Find("TopEndpoint");
        Transform bottomEndpoint = buttonTransform.Find("BottomEndpoint");

        if (rowType == 0)
        {
            bottomEndpoint.gameObject.SetActive(false);
            return topEndpoint;
        }
        else
        {
            topEndpoint.gameObject.SetActive(false);
            return bottomEndpoint;
        }
    }


    /// <summary>
    /// 上の行のボタンをクリックしたときの処理
    /// </summary>
    /// <param name="index">ボタンの位置</param>
    public void ClickTowRowButton(int index)
    {
        // Clicks do nothing until both answer lists hold ConnectLineCombinationNum entries,
        // because the loops below index them up to that count. The clicked top button is
        // highlighted at once and becomes the pending top selection.
        if (manager.ConnectLineUserAnswersTopRow.Count == manager.ConnectLineCombinationNum && manager.ConnectLineUserAnswersBottomRow.Count == manager.ConnectLineCombinationNum)
        {
            ChangeEndpoint(0, index, true);
            manager.SelectedTopRowValue = index;
            // 上行が選択されていたら
            if (manager.SelectedBottomRowValue != 0)
            {
                // 下行に選択された値が含まれていなかったら
                if (manager.ConnectLineUserAnswersBottomRow.Contains(manager.SelectedBottomRowValue) == false)
                {
                    // A pending bottom completes a pair only if no entry links it yet; otherwise
                    // the top stays selected and nothing is saved. The entry whose top matches
                    // loses its previous bottom's highlight and takes the new bottom.
                    for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
                    {
                        // 選択された上行とTopRowのvalueが一致したら
                        if (manager.ConnectLineUserAnswersTopRow[i] == manager.SelectedTopRowValue)
                        {
                            // 値の交換
                            // 以前つながっていたBottomRow使われていないよう変更
                            if (manager.ConnectLineUserAnswersBottomRow[i] != 0)
                            {
                                ChangeEndpoint(1, manager.ConnectLineUserAnswersBottomRow[i], false);
                            }
                            // 新しくつながるBottomRowをセット
                            manager.ConnectLineUserAnswersBottomRow[i] = manager.SelectedBottomRowValue;
                            // Clearing the selection inside the loop is harmless: no top value is
                            // 0, so later entries no longer match.
                            manager.SelectedTopRowValue = 0;
                            manager.SelectedBottomRowValue = 0;
                        }
                    }
                    // セットした状態で線を引く
                    for (int i = 0; i < manager.ConnectLineUserAnswersBottomRow.Count; i++)
                    {
                        // Every line is redrawn, not only the new one; entries whose bottom is 0
                        // have their line cleared.
                        DrawLine(manager.ConnectLineUserAnswersTopRow[i], manager.ConnectLineUserAnswersBottomRow[i]);
                    }
                    // ○×を判定
                    connectLineAnswerJudge.AnswerJudge();

                    // 回答履歴を保存
                    FindObjectOfType<SaveSetting>().UserAnswerHistorySave();
                }
            }
            else // 下行が選択されていなかったら
            {
                // 選択されたものが上行にあったら
                for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
                {
                    // manager.ConnectLineUserAnswersTopRowの値が同じ要素を探す
                    if (manager.ConnectLineUserAnswersTopRow[i] == manager.SelectedTopRowValue)
                    {
                        // With no bottom pending, clicking a top button unlinks it. Its old bottom
                        // is un-highlighted (index 0 has no endpoint entry, so for an unlinked top
                        // this does nothing), its line is cleared, and the top stays selected.
                        // This branch neither judges nor saves.
                        ChangeEndpoint(1, manager.ConnectLineUserAnswersBottomRow[i], false);
                        // BottomRowのつながりをリセットし、線もリセット
                        manager.ConnectLineUserAnswersBottomRow[i] = 0;
                        DrawLine(manager.ConnectLineUserAnswersTopRow[i], manager.ConnectLineUserAnswersBottomRow[i]);
                    }
                }
                // The earlier top click loses its highlight only if it is a different button that
                // is still unlinked. preTopRowValue - 1 works as a position because the top list
                // holds 1..N in order.
                if (preTopRowValue != index && preTopRowValue != 0 && manager.ConnectLineUserAnswersBottomRow[preTopRowValue - 1] == 0)
                {
                    ChangeEndpoint(0, preTopRowValue, false);
                }
                preTopRowValue = index;
            }
        }
    }

    /// <summary>
    /// 下の行のボタンをクリックしたとき
    /// </summary>
    /// <param name="index">ボタンの位置</param>
    public void ClickBottomRowButton(int index)
    {
        // Same guard as the top-row handler; here the pending top selection decides which branch
        // runs.
        if (manager.ConnectLineUserAnswersTopRow.Count == manager.ConnectLineCombinationNum && manager.ConnectLineUserAnswersBottomRow.Count == manager.ConnectLineCombinationNum)
        {
            ChangeEndpoint(1, index, true);
            manager.SelectedBottomRowValue = index;

            // 上の行が選択されていたら
            if (manager.SelectedTopRowValue != 0)
            {
                // 下行に選択された値が含まれていなかったら
                if (manager.ConnectLineUserAnswersBottomRow.Contains(manager.SelectedBottomRowValue) == false)
                {
                    // The selected bottom is free: it goes to the entry of the selected top, then
                    // all lines are redrawn, judged and saved.
                    for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
                    {
                        // 選択されたTopRowとTopRowにあるindex番目の値が一致したとき
                        if (manager.ConnectLineUserAnswersTopRow[i] == manager.SelectedTopRowValue)
                        {
                            // Bottomindex番目に代入
                            manager.ConnectLineUserAnswersBottomRow[i] = manager.SelectedBottomRowValue;
                            manager.SelectedTopRowValue = 0;
                            manager.SelectedBottomRowValue = 0;
                        }
                    }
                    // ConnectLineCombinationNumの数だけ線を引きく
                    for (int i = 0; i < manager.ConnectLineUserAnswersTopRow.Count; i++)
                    {
                        DrawLine(manager.ConnectLineUserAnswersTopRow[i], manager.ConnectLineUserAnswersBottomRow[i]);
                    }

                    // ○×を判定
                    connectLineAnswerJudge.AnswerJudge();

                    // 回答履歴を保存
                    FindObjectOfType<SaveSetting>().UserAnswerHistorySave();

                }
                else //  //選択されたBottomRow と 作られたBottomRow配列の値が同じだったら（ArrayErrorを避けるため）
                {
                    // The selected bottom is already linked: that link is removed and its top
                    // (position i + 1) un-highlighted before the bottom goes to the selected top.
                    // Example: with top [1,2] and bottom [2,0], top 2 selected, clicking bottom 2
                    // turns the bottom list into [0,0] and then [0,2], so the redraw clears top
                    // 1's line and draws the line from top 2 to bottom 2.
                    for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
                    {
                        // 選択されたBottomRowとBottomRowにあるindex番目の値が一致したとき
                        if (manager.ConnectLineUserAnswersBottomRow[i] == manager.SelectedBottomRowValue)
                        {
                            // TopRowの要素を空にすることで線を消す
                            ChangeEndpoint(0, i + 1, false);
                            manager.ConnectLineUserAnswersBottomRow[i] = 0;
                        }
                    }
                    for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
                    {
                        // 選択されたTopRowとTopRowにあるindex番目の値が一致したとき
                        if (manager.ConnectLineUserAnswersTopRow[i] == manager.SelectedTopRowValue)
                        {
                            // Bottomindex番目に代入
                            manager.ConnectLineUserAnswersBottomRow[i] = manager.SelectedBottomRowValue;
                            manager.SelectedTopRowValue = 0;
                            manager.SelectedBottomRowValue = 0;
                        }
                    }
                    for (int i = 0; i < manager.ConnectLineUserAnswersTopRow.Count; i++)
                    {
                        DrawLine(manager.ConnectLineUserAnswersTopRow[i], manager.ConnectLineUserAnswersBottomRow[i]);
                    }
                    // ○×を判定
                    connectLineAnswerJudge.AnswerJudge();

                    // 回答履歴を保存
                    FindObjectOfType<SaveSetting>().UserAnswerHistorySave();

                }
            }
            else // //上の行が選択されていなかったら
            {
                //  下行内に同値があるか
                if (manager.ConnectLineUserAnswersBottomRow.Contains(manager.SelectedBottomRowValue))
                {
                    // With no top pending, clicking a linked bottom button unlinks it and clears
                    // that line; the bottom stays highlighted as the new selection.
                    for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
                    {
                        // 選択されたBottomRowとBottomRowにあるindex番目の値が一致したとき
                        if (manager.ConnectLineUserAnswersBottomRow[i] == manager.SelectedBottomRowValue)
                        {
                            // TopRowの要素を空にすることで線を消す
                            ChangeEndpoint(0, i + 1, false);
                            manager.ConnectLineUserAnswersBottomRow[i] = 0;
                            DrawLine(manager.ConnectLineUserAnswersTopRow[i], manager.ConnectLineUserAnswersBottomRow[i]);
                        }
                    }
                }
                // An earlier, different bottom click loses its highlight only if no entry still
                // links to it.
                if (preBottomRowValue != index && preBottomRowValue != 0)
                {
                    if (manager.ConnectLineUserAnswersBottomRow.All(value => value != preBottomRowValue))
                    {
                        ChangeEndpoint(1, preBottomRowValue, false);
                    }
                    preBottomRowValue = 0;
                }
                preBottomRowValue = index;
            }
        }
    }


    /// <summary>
    /// When flag is true this shows the Blue child and hides Green, when false it does the reverse;
    /// ChangeBody then recolors the button. Keys not in the map, such as index 0, and entries whose
    /// object was destroyed (Unity's == reports those as null) are ignored.
    /// </summary>
    private void ChangeEndpoint(int rowType, int index, bool flag)
    {
        var key = (rowType, index);
        if (!endpoints.ContainsKey(key) || endpoints[key] == null) { return; }

        Transform endpoint = endpoints[(rowType, index)];
        endpoint.Find("Green").gameObject.SetActive(!flag);
        endpoint.Find("Blue").gameObject.SetActive(flag);

        ChangeBody(rowType, index, flag);
    }
    /// <summary>
    /// Applies one state to every registered endpoint; SetUserAnswer uses it to highlight all of
    /// them while results are judged.
    /// </summary>
    public void ChangeAllEndpoints(bool flag)
    {
        foreach (var kvp in endpoints)
        {
            (int rowType, int index) = kvp.Key;
            ChangeEndpoint(rowType, index, flag);
        }
    }

    /// <summary>
    /// The endpoint's parent is the button. Image buttons show the state through the outline, 6
    /// units wide when highlighted and 3 otherwise, in BlueCode or GreenCode; text buttons, whose
    /// ImageLayout SetText hid, recolor the body instead.
    /// </summary>
    private void ChangeBody(int rowType, int index, bool flag)
    {
        var key = (rowType, index);
        if (!endpoints.ContainsKey(key) || endpoints[key] == null) { return; }

        Transform buttonTransform = endpoints[(rowType, index)].parent;
        Transform body = buttonTransform.Find("Body");
        bool hasImage = body.Find("ImageLayout").gameObject.activeSelf;
        Image image = body.GetComponent<Image>();
        Outline outline = body.GetComponent<Outline>();
        Color color = colorCodeConverter.GetColor(flag ? BlueCode : GreenCode);

        if (hasImage)
        {
            int distance = flag ? 6 : 3;
            outline.effectDistance = new Vector2(distance, -distance);
            outline.effectColor = color;
        }
        else
        {
            image.color = color;
        }
    }

    /// <summary>
    /// Hides the pencil panels and the pen icon; pencilFooter must already have been set by
    /// ConnectLineStart.
    /// </summary>
    public void ShowJudgementResult()
    {
        GameObject[] panels = new GameObject[manager.ConnectLineAnswerFieldCount];

        // ペンのアイコンを消す
        pencilFooter.transform.Find("PencilPanels").gameObject.SetActive(false);
        pencilFooter.transform.Find("PencilPanels/PenIcon").gameObject.SetActive(false);


    }
    public void SetUserAnswer()
    {
        // 現在の問題の番号を取得
        int ConnectLineIndex = manager.CurrentQuestionIndex - 1;

        // 問題がリストに存在するか確認
        if (manager.ConnectLineUserAnswerTopEachQuestion.ContainsKey(ConnectLineIndex) && manager.ConnectLineUserAnswerBottomEachQuestion.ContainsKey(ConnectLineIndex))
        {
            // Restores the answer saved for the current question (key CurrentQuestionIndex - 1),
            // but only when both saved lists exist and hold ConnectLineCombinationNum entries.
            // Each saved pair is drawn, and DrawLine highlights the linked endpoints. Unlinked
            // tops are un-highlighted, and the list 1..N minus the linked bottoms gives the
            // bottoms to un-highlight.
            int topRowCount = manager.ConnectLineUserAnswerTopEachQuestion[ConnectLineIndex].Count;
            int bottomCount = manager.ConnectLineUserAnswerBottomEachQuestion[ConnectLineIndex].Count;

            // リストが初期化済みか確認
            if (topRowCount == manager.ConnectLineCombinationNum && bottomCount == manager.ConnectLineCombinationNum)
            {
                // 未接続のボトムを保持するリストを作成
                List<int> JudgeUserAnswerBottom = new List<int>();
                for (int i = 1; i <= manager.ConnectLineCombinationNum; i++)
                {
                    JudgeUserAnswerBottom.Add(i);
                }

                for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
                {
                    if (0 < bottomCount)
                    {
                        int topRowUserAnswer = manager.ConnectLineUserAnswerTopEachQuestion[ConnectLineIndex][i];
                        int bottomRowUserAnswer = manager.ConnectLineUserAnswerBottomEachQuestion[ConnectLineIndex][i];

                        DrawLine(topRowUserAnswer, bottomRowUserAnswer);
                        // ボトム側のマーク
                        if (bottomRowUserAnswer != 0)
                        {
                            JudgeUserAnswerBottom.Remove(bottomRowUserAnswer);
                        }
                        else
                        {
                            ChangeEndpoint(0, topRowUserAnswer, false);
                        }
                    }
                }
                foreach (int index in JudgeUserAnswerBottom)
                {
                    ChangeEndpoint(1, index, false);
                }

            }
        }
        // 判定結果画面にのみ置く処理
        if (manager.JudgeStatus == true)
        {
            // In judge mode every endpoint is highlighted, overriding the un-highlighting above;
            // this runs even when no saved answer exists.
            ChangeAllEndpoints(true);
        }
    }
    public void DrawLine(int topRow, int bottomRow)
    {
        // The line belongs to the top button, whose UserAnswerBottomObject carries the
        // LineRenderer, so each top button shows at most one line. topRow must be a key of
        // TopRowButtons even when the line is being cleared.
        GameObject bottomImageTransform = manager.TopRowButtons[topRow].transform.Find("UserAnswerBottomObject").gameObject;
        Vector3 bottomImagePoint = new Vector3(bottomImageTransform.transform.position.x, bottomImageTransform.transform.position.y, 0);
        LineRenderer lineRenderer = bottomImageTransform.GetComponent<LineRenderer>();

        lineRenderer.startWidth = 0.07f; // 線の幅（適宜調整）
        lineRenderer.endWidth = 0.07f;
        // Width, a new material and a fully opaque BlueCode color are set on every call.
        lineRenderer.material = new Material(Shader.Find("Sprites/Default")); // 適切なシェーダーを選択
        lineRenderer.material.color = colorCodeConverter.GetColor(BlueCode); // 青色にする
        Color color = lineRenderer.material.color;
        color.a = 1f; // アルファ値を1にする
        lineRenderer.material.color = color;

        // With both ends present, the bottom button's UserAnswerTopObject becomes the far end,
        // both endpoints are highlighted, and the points are shortened and moved into the top
        // button's local space. A 0 on either side sets no positions, which clears the line.
        if (topRow != 0 && bottomRow != 0)
        {
            GameObject topImageTransform = manager.BottomRowButtons[bottomRow].transform.Find("UserAnswerTopObject").gameObject;
            ChangeEndpoint(0, topRow, true);
            ChangeEndpoint(1, bottomRow, true);
            Vector3 topRowImagePoint = new Vector3(topImageTransform.transform.position.x, topImageTransform.transform.position.y, 0);
            Vector3[] points = { bottomImagePoint, topRowImagePoint };
            points = ChangeLineLength(points);
            points = ChangeToLocalPoints(points, topRow);
            lineRenderer.positionCount = 2;
            lineRenderer.SetPositions(points);
        }
        else
        {
            lineRenderer.positionCount = 0;
        }
    }

    private Vector3[] ChangeLineLength(Vector3[] prePositions)
    {
        // Moves both points toward their midpoint by the factor k, so the line becomes LINE_GAP
        // shorter, 0.075 at each end. Example: (0,0) and (0,3) give length 3, k = 2.85 / 3 = 0.95
        // and midpoint (0,1.5), so the new points are (0,0.075) and (0,2.925), length 2.85. z
        // becomes 0.
        float preLength = Mathf.Sqrt(Mathf.Pow(prePositions[0].x - prePositions[1].x, 2) + Mathf.Pow(prePositions[0].y - prePositions[1].y, 2));
        float k = (preLength - LINE_GAP) / preLength;

        Vector3 center = new Vector3((prePositions[0].x + prePositions[1].x) / 2, (prePositions[0].y + prePositions[1].y) / 2, 0);

        Vector3 newPosition0 = new Vector3(k * prePositions[0].x + (1 - k) * center.x, k * prePositions[0].y + (1 - k) * center.y, 0);
        Vector3 newPosition1 = new Vector3(k * prePositions[1].x + (1 - k) * center.x, k * prePositions[1].y + (1 - k) * center.y, 0);
        return new Vector3[] { newPosition0, newPosition1 };
    }

    private Vector3[] ChangeToLocalPoints(Vector3[] prePositions, int topRow)
    {
        Vector3[] newPositions = new Vector3[2];

        // Both points are converted with the top button's InverseTransformPoint, placing the line
        // relative to that button, and are then lifted by LINE_POSITION_SHIFT.
        Vector3 localPointsLeft = manager.TopRowButtons[topRow].transform.InverseTransformPoint(prePositions[0]);
        Vector3 localPointsRight = manager.TopRowButtons[topRow].transform.InverseTransformPoint(prePositions[1]);

        newPositions[0] = new Vector3(localPointsLeft.x, localPointsLeft.y + LINE_POSITION_SHIFT, 0);
        newPositions[1] = new Vector3(localPointsRight.x, localPointsRight.y + LINE_POSITION_SHIFT, 0);

        return newPositions;
    }
}
