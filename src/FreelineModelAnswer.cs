/*
 * Draws a free-line question's model answer as coloured line segments scaled to fit the answer
 * area. It also draws the correct and incorrect regions once after each enable. On enable it sets
 * the display area size for question type "F" or "FC". When the manager's JudgeStatus is set,
 * SetFreelineModel hides the pencil panels, deletes the tagged answer-frame children, computes the
 * scale rate and hands the display info to CommonSkillDraw before building one LineRenderer per
 * segment. For those types, Update calls SetCorrectArea and SetIncorrectArea on the first frame
 * after enabling, guarded by isOnceCalled.
 */
using System.Linq;
using Jaltalia;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class FreelineModelAnswer : MonoBehaviour
{
    private CommonSkillDraw csd;
    private Manager manager;
    private Controller controller;
    private GameObject[] points;
    private GameObject pencilFooter;
    private float originalImageWidth;
    private float originalImageHeight;
    private float compImageWidth;  //縮小サイズイメージ画像の横幅
    private float compImageHeight;  //縮小サイズイメージ画像の縦幅
    /// <summary>
    /// Multiplies original-image pixel coordinates to get display coordinates;
    /// DefaultImageScaleRateCalc sets it, and it must be set before the model answer points are
    /// scaled.
    /// </summary>
    private float compPercentage;  //オリジナルサイズ画像表示の縮小率
    Color32 white_color = new Color32(255, 255, 255, 255);  //配置物の透明度用変数
    private Jaltalia.ColorCodeConverter colorCodeConverter = null;  //カラーコード変換用
    private bool isFixedWidth; //横幅に固定するかどうか
    /// <summary>
    /// Size the answer image takes in the display area after aspect fitting: x is width and y is
    /// height, and the line positions stay within it.
    /// </summary>
    private Vector2 skillImageGameObjectDelta; //叩き台画面の解答枠オブジェクト表示領域inspcator値
    //AspectFit
    private float displayAreaWidth;  //表示エリアの横幅
    private float displayAreaHeight;  //表示エリアの縦幅
    /// <summary>
    /// OnEnable clears it, so Update draws the areas again once per activation.
    /// </summary>
    private bool isOnceCalled; //一度だけ処理したいときに使用するflag

    void Awake()
    {
        csd = FindObjectOfType<CommonSkillDraw>();
        colorCodeConverter = new Jaltalia.ColorCodeConverter();

        manager = FindObjectOfType<Manager>();
        controller = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// Any question type other than "F" or "FC" leaves the previous values in place, which start at
    /// 0; this must run before the scale rate is calculated.
    /// </summary>
    private void GetFreelineAnswerAreaInfo()
    {
        if (manager.QuestionType == "F")
        {
            displayAreaWidth = 1330f;
            displayAreaHeight = 661f;
        }
        else if (manager.QuestionType == "FC")
        {
            displayAreaWidth = 1100f;
            displayAreaHeight = 546f;
        }
    }

    void OnEnable()
    {
        // The area size has to be set before SetFreelineModel, which fits the image into it.
        GetFreelineAnswerAreaInfo();
        if (manager.JudgeStatus)  //解答アニメーションを行うかどうかのフラグ、最初にSetActiveさせたときに実行させない為
        {
            if (manager.QuestionType == "F" || manager.QuestionType == "FC")
            {
                SetFreelineModel();
            }
        }

        isOnceCalled = false;
    }

    void Update()
    {
        if (manager.QuestionType == "F" || manager.QuestionType == "FC")
        {
            // Only the first Update after each enable draws; later frames skip until OnEnable
            // clears the flag again.
            if (!isOnceCalled)
            {
                SetCorrectArea();
                SetIncorrectArea();

                isOnceCalled = true;
            }
        }
    }

    /// <summary>
    /// Calls the shared drawer once for every point j of every correct shape i, passing only the
    /// indexes and the "correct" label.
    /// </summary>
    public void SetCorrectArea()
    {
        for (int i = 0; i < manager.CorrectShapePoints.Count; i++)
        {
            for (int j = 0; j < manager.CorrectShapePoints[i].Count; j++)
            {
                csd.DrawShape(i, j, "correct");
            }
        }
    }

    /// <summary>
    /// Same walk as SetCorrectArea, over the incorrect shapes with the "incorrect" label.
    /// </summary>
    public void SetIncorrectArea()
    {
        for (int i = 0; i < manager.IncorrectShapePoints.Count; i++)
        {
            for (int j = 0; j < manager.IncorrectShapePoints[i].Count; j++)
            {
                csd.DrawShape(i, j, "incorrect");
            }
        }
    }

    //未解答問題画像の拡縮率計算メソッド　横幅固定と縦軸固定の２パターンが存在
    void DefaultImageScaleRateCalc()
    {
        // CurrentQuestionIndex is one-based, so question 1 reads entry 0 of DefaultImageIds.
        int currentQuestion = manager.CurrentQuestionIndex - 1;
        string id = manager.DefaultImageIds[currentQuestion];
        // The returned array holds the height first and the width second.
        float[] hw = controller.ImageHightAndWidth(id);

        originalImageHeight = hw[0];
        originalImageWidth = hw[1];

        // Both question types run the same steps and differ only in the area size set by
        // GetFreelineAnswerAreaInfo.
        if (manager.QuestionType == "FC")
        {
            Vector2 sideWidthAndHeight = controller.HoldAspectScaleWidthAndHeight(originalImageWidth, originalImageHeight, displayAreaWidth, displayAreaHeight);

            isFixedWidth = controller.IsFixedWidth(sideWidthAndHeight, displayAreaWidth, displayAreaHeight);

            skillImageGameObjectDelta = controller.HoldAspectScaleCompPercentage(sideWidthAndHeight, displayAreaWidth, displayAreaHeight, isFixedWidth);

            // With a fixed width the rate comes from the heights, otherwise from the widths; an
            // original height of 1000 and a fitted height of 500 give 0.5.
            if (isFixedWidth)
            {
                compPercentage = skillImageGameObjectDelta.y / originalImageHeight;
            }
            else
            {
                compPercentage = skillImageGameObjectDelta.x / originalImageWidth;
            }
        }
        else if (manager.QuestionType == "F")
        {
            Vector2 sideWidthAndHeight = controller.HoldAspectScaleWidthAndHeight(originalImageWidth, originalImageHeight, displayAreaWidth, displayAreaHeight);

            isFixedWidth = controller.IsFixedWidth(sideWidthAndHeight, displayAreaWidth, displayAreaHeight);

            skillImageGameObjectDelta = controller.HoldAspectScaleCompPercentage(sideWidthAndHeight, displayAreaWidth, displayAreaHeight, isFixedWidth);

            if (isFixedWidth)
            {
                compPercentage = skillImageGameObjectDelta.y / originalImageHeight;
            }
            else
            {
                compPercentage = skillImageGameObjectDelta.x / originalImageWidth;
            }
        }
    }

    //解答の色を変える
    public Color SetModelAnswerColor(int answerIndex)
    {
        Color answerColor = white_color;


        // An answer with no pen colour entry stays white; with two colours, answer index 2 gets
        // white.
        if (answerIndex < manager.PenColor.Count)
        {
            answerColor = colorCodeConverter.GetColor(manager.PenColor[answerIndex]);
        }

        return answerColor;
    }

    //模範解答の表示
    public void SetFreelineModel()
    {
        // The one-based question index becomes a list index here, as in DefaultImageScaleRateCalc.
        int currentQuestion = manager.CurrentQuestionIndex - 1;
        GameObject[] Renderers = new GameObject[manager.FreelineAnswerFieldCount];
        GameObject[] MaruBatsus = new GameObject[manager.FreelineAnswerFieldCount];

        GameObject pencilCanvas = GameObject.Find("PencilFooterCanvas");
        pencilFooter = pencilCanvas.transform.Find("PencilFooter").gameObject;

        // The pen icon and the panel that holds it are hidden while the model answer is shown.
        pencilFooter.transform.Find("PencilPanels/PenIcon").gameObject.SetActive(false);
        pencilFooter.transform.Find("PencilPanels").gameObject.SetActive(false);

        //最初に配置する解答枠オブジェクトを削除する
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            Transform child = gameObject.transform.GetChild(i);
            if (child.tag == "JudgeLineObject1" || child.tag == "JudgeLineObject2" || child.tag == "JudgeLineObject3" || child.tag == "JudgeLineObject4")
            {
                Destroy(child.gameObject);
                child = null;
            }
        }

        // Must run before SetDisplayInfo and the vertex scaling below, because both use
        // compPercentage and the fitted size.
        DefaultImageScaleRateCalc();// 縮小率を求める。

        csd.SetDisplayInfo(manager.QuestionType, gameObject, displayAreaWidth, displayAreaHeight, skillImageGameObjectDelta, compPercentage, isFixedWidth);

        float start_x = 0;
        float start_y = 0;
        float end_x = 0;
        float end_y = 0;

        string id = manager.DefaultImageIds[currentQuestion];
        float[] hw = controller.ImageHightAndWidth(id);

        float imageHeight = hw[0];
        float imageWidth = hw[1];

        float compImageHeight = skillImageGameObjectDelta.y;
        float compImageWidth = skillImageGameObjectDelta.x;


        // Positions start at the top-left origin and run right and downward, which is why end_y is
        // negative.
        start_x = 0;
        end_x = compImageWidth;
        start_y = 0;
        end_y = -compImageHeight;


        Vector3 start_z = new Vector3(0, 0, 0);
        Vector3 end_z = new Vector3(0, 0, 0);  //Z座標

        Vector3[] positions = new Vector3[2];  //ポジションの配列
                                               //Prefabs/Study/LineRendererObject

        for (int answerIndex = 0; answerIndex < manager.FreelineAnswerFieldCount; answerIndex++)
        {
            // FreelineModelAnswersPoints needs at least FreelineAnswerFieldCount entries; each
            // entry is one stroke of points in original-image pixels.
            int drawablePointsCount = manager.FreelineModelAnswersPoints[answerIndex].Count;
            Vector3[] vertices = new Vector3[drawablePointsCount];

            for (var i = 0; i < drawablePointsCount; i++)
            {
                var point = manager.FreelineModelAnswersPoints[answerIndex][i];
                // A point at (200, 100) with rate 0.5 becomes (100, -50); y is negated so the
                // stroke runs downward as it does on the image.
                vertices[i] = new Vector3(point.x * compPercentage, -point.y * compPercentage, 0);
            }

            //描画する
            for (var i = 0; i < vertices.Length; i++)
            {
                // Each segment starts at the previous vertex; for i = 0 both ends fall on vertex
                // 0.
                if (i == 0)
                {
                    start_x = vertices[0].x;
                    start_y = vertices[0].y;
                    positions[0] = new Vector3(start_x, start_y, start_z.z);
                }
                else
                {
                    start_x = vertices[i - 1].x;
                    start_y = vertices[i - 1].y;
                    positions[0] = new Vector3(start_x, start_y, start_z.z);
                }

                if (i == i - 1)
                {
                    end_x = vertices[0].x;
                    end_y = vertices[0].y;
                    positions[1] = new Vector3(end_x, end_y, end_z.z);
                }
                else
                {
                    end_x = vertices[i].x;
                    end_y = vertices[i].y;
                    positions[1] = new Vector3(end_x, end_y, end_z.z);
                }

                // A new prefab instance is made per segment, so a stroke of n points yields n
                // LineRenderer children.
                GameObject liner = Instantiate((GameObject)Resources.Load("Prefabs/Study/LineRendererObject"));  //Prefab読込
                liner.name = "LineRendererObject" + answerIndex + 1;  //Prefab名変更
                // Passing false keeps the prefab's local transform, so the segment is placed in
                // the parent's local space.
                liner.transform.SetParent(this.gameObject.transform, false);  //親gameObjectを指定
                LineRenderer line = liner.GetComponent<LineRenderer>();

                float width = 0.07f;  //解答を示す手書き線の太さ
                line.startWidth = width; //始端の太さ
                line.endWidth = width; //終端の太さ
                line.positionCount = positions.Length;
                line.SetPositions(positions);  //値セット
                //線のループを無効にします。
                line.loop = false;
                //ワールド座標系ではなく、ローカル座標系で線を描画します
                line.useWorldSpace = false;
                // The colour is chosen by answer index, so all segments of one field share its pen
                // colour.
                line.material.color = SetModelAnswerColor(answerIndex);
            }
        }
    }

    private void OnDestroy()
    {
        csd = null;
        manager = null;
        controller = null;
        points = null;
        pencilFooter = null;
        colorCodeConverter = null;
    }
}
