/*
 * Draws the correct pairing for a line-connecting question as dotted lines. OnEnable clears a
 * flag, and the first OnGUI call after it runs four steps once: rebuild the model table, gather
 * button objects from the two serialized rows, switch on their model-answer anchors, and draw dots
 * for each pair the user got wrong. The model table is built the same way as in the answer judge,
 * from the manager's row types and relation ids.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectLineModelAnswer : MonoBehaviour
{
    private Manager manager;
    private Jaltalia.ColorCodeConverter colorCodeConverter;
    [SerializeField]
    private GameObject connectLineTopRow = null;
    [SerializeField]
    private GameObject connectLineBottomRow = null;
    private int[,] modelAnswers;
    private GameObject[] topRowButton;
    private GameObject[] bottomRowButton;
    /// <summary>
    /// Unity can call OnGUI several times per frame. Without this flag, the dots would be
    /// instantiated again on every call.
    /// </summary>
    private bool isCalled;

    private void Awake()
    {
        manager = FindObjectOfType<Manager>();
        colorCodeConverter = new Jaltalia.ColorCodeConverter();
    }

    private void OnEnable()
    {
        this.isCalled = false;
    }

    private void OnGUI()
    {
        if (!this.isCalled) {
            GetModelAnswerValue();
            GetImageButtonObject();
            DisplayImageButton();
            DisplayModelAnswer();
            this.isCalled = true;
        }
    }

    private void OnDestroy()
    {

        manager = null;
        connectLineTopRow = null;
        connectLineBottomRow = null;
        colorCodeConverter = null;
        modelAnswers = null;       // ここだけの管理は怖いので、他の配列も同時消去
        topRowButton = null;
        bottomRowButton = null;
    }

    // 正解値を取得
    private void GetModelAnswerValue()
    {
        // Rows hold one-based (top, bottom) positions of panels that share a RelationId, so
        // modelAnswers[i,0] is set to i+1.
        modelAnswers = new int[manager.ConnectLineCombinationNum, 2];
        System.Collections.Generic.List<string> topAnswerStorage = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<string> bottomAnswerStorage = new System.Collections.Generic.List<string>();

        for (int i = 0; i < manager.ConnectLinePanelCount; i++)
        {
            if (manager.ConnectLineRowType[i] == 0)
            {
                topAnswerStorage.Add(manager.ConnectLineRelationId[i]);
            }
            if (manager.ConnectLineRowType[i] == 1)
            {
                bottomAnswerStorage.Add(manager.ConnectLineRelationId[i]);
            }
        }
        for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
        {
            for (int j = 0; j < manager.ConnectLineCombinationNum; j++)
            {
                if (topAnswerStorage[i] == bottomAnswerStorage[j])
                {
                    modelAnswers[i, 0] = i + 1;
                    modelAnswers[i, 1] = j + 1;
                }
            }
        }
    }

    //画像ボタンとなるゲームオブジェクトを取得
    private void GetImageButtonObject()
    {
        // Buttons are collected only when both rows have exactly ConnectLineCombinationNum
        // children, and otherwise every slot stays null. The check does not depend on i, so it
        // passes or fails for all slots at once.
        topRowButton = new GameObject[manager.ConnectLineCombinationNum];
        bottomRowButton = new GameObject[manager.ConnectLineCombinationNum];
        for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
        {
            if (connectLineTopRow.transform.childCount == manager.ConnectLineCombinationNum && connectLineBottomRow.transform.childCount == manager.ConnectLineCombinationNum)
            {
                topRowButton[i] = connectLineTopRow.transform.GetChild(i).gameObject;

                bottomRowButton[i] = connectLineBottomRow.transform.GetChild(i).gameObject;
            }
        }
    }

    //ボタン内のオブジェクトの表示非表示を切り替え
    private void DisplayImageButton()
    {
        for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
        {
            // Null slots come from a failed child-count check, and no anchors are switched on
            // then.
            if (topRowButton[i] == null || bottomRowButton[i] == null)
            {
                continue;
            }
            topRowButton[i].transform.Find("ModelAnswerBottomObject").gameObject.SetActive(true);
            bottomRowButton[i].transform.Find("ModelAnswerTopObject").gameObject.SetActive(true);
        }
    }

    // 正解値描画
    private void DisplayModelAnswer()
    {
        for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
        {
            if (connectLineTopRow.transform.childCount == manager.ConnectLineCombinationNum && connectLineBottomRow.transform.childCount == manager.ConnectLineCombinationNum)
            {
                // Only positions where the model bottom differs from the user's bottom at the same
                // index get a line, so correct pairs draw nothing. The user's bottom list must
                // hold at least ConnectLineCombinationNum entries.
                if (modelAnswers[i, 1] != manager.ConnectLineUserAnswersBottomRow[i])
                {
                    Vector3 topRowPos = topRowButton[modelAnswers[i, 0] - 1].transform.Find("ModelAnswerBottomObject").gameObject.transform.position;
                    Vector3 bottomRowPos = bottomRowButton[modelAnswers[i, 1] - 1].transform.Find("ModelAnswerTopObject").gameObject.transform.position;

                    // 2点間の距離 x 8 を求める
                    int num = 0;
                    int topNum = modelAnswers[i, 0];
                    int bottomNum = modelAnswers[i, 1];
                    // Matching indexes use a fixed 8 dots. Otherwise the distance is rounded up
                    // and multiplied by 8, so a distance of 2.3 gives 3 × 8 = 24 dots.
                    if (modelAnswers[i, 0] - 1 == modelAnswers[i, 1] - 1)
                    {
                        num = 8;
                    }
                    else
                    {
                        num = (int)Mathf.Ceil(Vector3.Distance(topRowPos, bottomRowPos)) * 8;
                    }

                    // 2点の距離をnum分に分割
                    for (int j = 0; j < num; j++)
                    {
                        // Dot j sits at fraction (j+1)/num along the segment. The first dot is one
                        // step away from the top anchor and the last lands on the bottom anchor;
                        // with num 8 the fractions run from 1/8 to 8/8.
                        float x = topRowPos.x + (bottomRowPos.x - topRowPos.x) * (j + 1) / num;
                        float y = topRowPos.y + (bottomRowPos.y - topRowPos.y) * (j + 1) / num;

                        // The prefab is loaded from Resources once for each dot. Each dot is
                        // tinted with the given color code and parented to the top anchor of
                        // position i, which is the anchor the line starts from because
                        // modelAnswers[i,0] is i+1.
                        GameObject ConnectLineDot = Instantiate((GameObject)Resources.Load("Prefabs/Study/ModelLineDot"));

                        ConnectLineDot.GetComponent<Image>().color = colorCodeConverter.GetColor("#007FFF");
                        ConnectLineDot.transform.SetParent(topRowButton[i].transform.Find("ModelAnswerBottomObject").gameObject.transform, false);
                        // The world position is set after parenting and overrides the local
                        // position that SetParent kept. z is forced to 0.
                        ConnectLineDot.transform.position = new Vector3(x, y, 0);
                        ConnectLineDot.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                    }
                }
            }
        }
    }

    private Color32 white_color = new Color32(255, 255, 255, 255);
}
