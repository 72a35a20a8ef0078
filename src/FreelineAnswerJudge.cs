/*
 * Grades one freehand line drawn by the user against the model answer for a given line colour, and
 * writes true or false into the manager's judgement results. OnEnable first sets the display area
 * for question type F or FC and derives compPercentage. That factor scales model points, passing
 * points and area polygons to the user's scale, and AnswerJudge must run after it is set.
 * AnswerJudge loads per-weight thresholds into shared fields and then combines several checks: a
 * weighted distance check, a loop check, model-line coverage, required passing points, an endpoint
 * check, and point-in-polygon tests for correct and incorrect areas.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Linq;
using BestHTTP;


//自由線引きの模範解答に対しての判定をします。
public class FreelineAnswerJudge : MonoBehaviour
{
    //以下変数
    LineRenderer[] writeLineArray;//画像に変更が加えられた画像達
    Manager manager;
    Controller controller;
    /// <summary>
    /// Rebuilt on each CalculateWeightedAverageOfLine call; entry i-1 holds the weight that
    /// Weighting gave the step from user point i-1 to point i.
    /// </summary>
    float[] weights;//重み
    /// <summary>
    /// Running sum of the weights above, used as the divisor of the weighted average.
    /// </summary>
    int weight;//線分の重さ
    float[] referencePointArray;//基準で起点になる点
    /// <summary>
    /// Ratio of displayed image size to source image size, set by DefaultImageScaleRateCalc and
    /// multiplied into every model-side point in AnswerJudge.
    /// </summary>
    float compPercentage;//比率
    GameObject freelineAnswerImage; //模範解答画像
    bool isFixedWidth;
    Vector2 skillImageGameObjectDelta;
    float displayAreaWidth; //模範解答が配置出来る領域
    float displayAreaHeight; //模範解答が配置出来る領域
    Transform parent; //出力先の親
    bool isOnceCalled; //一回だけ処理
    SkillImageScaleHandler s;
    //以上

    //以下定数
    private int loopNum = 2;
    /// <summary>
    /// The weighted average distance must stay below this for WeightedAverageJudge to pass;
    /// AnswerWeightCalc overwrites it with 30, 40 or 50 before each judgement.
    /// </summary>
    private float referenceNum = 40f;
    private float passPointNum = 20f;  //通過点基準距離（この距離だけ離れていればよい）
    /// <summary>
    /// Largest distance at which a user endpoint counts as matching a model endpoint in
    /// StartEndJudge; AnswerWeightCalc leaves it unchanged.
    /// </summary>
    private float referencePoint = 28f;//始点終点基準距離
    private double threshold_Parallel = 0.3;//平行判定のしきい値（Mathf.Sin(0.1f * Mathf.Deg2Rad)）？
    /// <summary>
    /// Largest allowed gap between the user line's start and end when the model answer is a closed
    /// loop.
    /// </summary>
    private float userLineStartEndThreshold = 200f; //ユーザー線画線分始点終点基準距離
    /// <summary>
    /// Share of model points the user line must reach when the colour has no correct area.
    /// </summary>
    private float passingThreshold = 0.8f; //通過点判定の割合しきいち
    /// <summary>
    /// Share of model points the user line must reach when a correct area exists.
    /// </summary>
    private float passingThresholdForCorrectArea = 0.7f; //正解エリア通過点判定の割合しきいち
    private float lengthDiffThreshold = 100f; //ユーザー線とモデル線の長さの差のしきい値
    /// <summary>
    /// Winding-angle sum, in degrees, above which PointInTargetArea treats a point as inside; a
    /// point enclosed once sums to about plus or minus 360, and one outside to about 0.
    /// </summary>
    private const float SURROUNDED_JUDGE_ANGLE = 350.0f; //包まれ判定の角度しきい値
    private const int VERTICAL_THRESHOLD = 4; //垂直にしかならない方向判定のしきい値
    //以上

    //以下自分のメソッド
    private void Awake()
    {
        // OnEnable and the judging code read manager and controller without null checks, so these
        // lookups must find the scene objects before the component is enabled.
        manager = GameObject.FindObjectOfType<Manager>();
        controller = GameObject.FindObjectOfType<Controller>();
        s = GameObject.FindObjectOfType<SkillImageScaleHandler>();
    }

    void CustomStart()
    {
        parent = this.gameObject.transform;
    }

    private void OnEnable()
    {
        String qtype = manager.QuestionType;
        // parent is set only on the first enable; later enables only refresh the display area and
        // the scale.
        if (!isOnceCalled)
        {
            CustomStart();
            isOnceCalled = true;
        }
        // The two question types use different display areas; any other type keeps the area from
        // the previous enable, or zero on the first.
        if (qtype == "F")
        {
            displayAreaWidth = 1330f;
            displayAreaHeight = 661f;
        }
        else if (qtype == "FC")
        {
            displayAreaWidth = 1100f;
            displayAreaHeight = 546f;
        }
        DefaultImageScaleRateCalc(qtype);
    }

    /// <summary>
    /// Copies the threshold set chosen by the model line's weight level (1, 2, 3 or any other
    /// value) into the shared threshold fields. AnswerJudge calls it first, so each judgement uses
    /// its own colour's level and not the one left by the previous call. referencePoint and
    /// passingThresholdForCorrectArea are not touched here.
    /// </summary>
    public void AnswerWeightCalc(int lineColor)
    {
        //重み調整部分
        switch (manager.FreelineModelLinesWeight[lineColor])
        {
            //一般
            case 1:
                referenceNum = 30f;
                passPointNum = 16f;
                userLineStartEndThreshold = 50f;
                passingThreshold = 0.8f;
                threshold_Parallel = 0.3;
                lengthDiffThreshold = 100f;
                break;
            //一般
            case 2:
                referenceNum = 40f;
                passPointNum = 22f;
                userLineStartEndThreshold = 50f;
                passingThreshold = 0.8f;
                threshold_Parallel = 0.3;
                lengthDiffThreshold = 100f;
                break;
            case 3:
                referenceNum = 50f;//狭い範囲ほど厳しくなる
                passPointNum = 34f;
                userLineStartEndThreshold = 50f;
                passingThreshold = 0.8f;
                threshold_Parallel = 0.3;//多ければ多いほど厳しくなる
                lengthDiffThreshold = 100f;
                break;
            default:
                referenceNum = 40f;
                passPointNum = 22f;
                userLineStartEndThreshold = 200f; //ユーザー線画線分始点終点基準距離。使用不可
                passingThreshold = 0.9f; //通過点判定の割合しきいち
                threshold_Parallel = 0.3; //平行判定のしきい値
                lengthDiffThreshold = 100f;//ユーザー線とモデル線の長さの差のしきい値
                break;
        }
        /*重み調整部分終わり*/
    }

    /// <summary>
    /// Returns the vector from (x1, y1) to (x2, y2); for (1, 2) to (4, 6) that is (3, 4).
    /// </summary>
    public Vector2 PointToOtherPointVector(float x1, float y1, float x2, float y2)
    {
        float vectorX = x2 - x1;
        float vectorY = y2 - y1;
        Vector2 v = new Vector2(vectorX, vectorY);
        return v;
    }

    /// <summary>
    /// Derives compPercentage for the current question's default image. The controller fits the
    /// image into the display area while keeping its aspect ratio, and the fitted size along the
    /// axis chosen by IsFixedWidth is divided by the matching source size. Other question types
    /// leave compPercentage unchanged.
    /// </summary>
    private void DefaultImageScaleRateCalc(String qtype)
    {
        // CurrentQuestionIndex is one-based here, so index 1 maps to DefaultImageIds[0].
        int qIdx = manager.CurrentQuestionIndex - 1;
        string dfmId = manager.DefaultImageIds[qIdx];
        // The returned array is read as height at index 0 and width at index 1.
        float[] ary = controller.ImageHightAndWidth(dfmId);
        float height = ary[0];
        float width = ary[1];

        if (qtype == "FC")
        {
            Vector2 scaleWHArray = controller.HoldAspectScaleWidthAndHeight(width, height, displayAreaWidth, displayAreaHeight);
            isFixedWidth = controller.IsFixedWidth(scaleWHArray, displayAreaWidth, displayAreaHeight);
            skillImageGameObjectDelta = controller.HoldAspectScaleCompPercentage(scaleWHArray, displayAreaWidth, displayAreaHeight, isFixedWidth);
            // When IsFixedWidth is true the ratio comes from the y component over the height: a
            // fitted y of 546 for an image 1092 high gives 0.5.
            if (isFixedWidth)
            {
                compPercentage = skillImageGameObjectDelta.y / height;
            }
            else
            {
                compPercentage = skillImageGameObjectDelta.x / width;
            }
        }
        else if (qtype == "F")
        {
            Vector2 scaleWHArray = controller.HoldAspectScaleWidthAndHeight(width, height, displayAreaWidth, displayAreaHeight);
            isFixedWidth = controller.IsFixedWidth(scaleWHArray, displayAreaWidth, displayAreaHeight);
            skillImageGameObjectDelta = controller.HoldAspectScaleCompPercentage(scaleWHArray, displayAreaWidth, displayAreaHeight, isFixedWidth);
            if (isFixedWidth)
            {
                compPercentage = skillImageGameObjectDelta.y / height;
            }
            else
            {
                compPercentage = skillImageGameObjectDelta.x / width;
            }
        }
    }

    private float GetTheDifferenceBetweenTwoPoints(Vector2 a, Vector2 b)
    {
        float difference = Vector2.Distance(a, b);//
        return difference;
    }

    //以下アルゴリズム
    public void AnswerJudge(int lineColor)
    {
        // Judges the line drawn in one colour and writes the result to
        // JudgementResultList[question][0][lineColor]. When the user has drawn no points for that
        // colour, nothing is written and any earlier result stays. All stroke points of the colour
        // form one line, in drawing order.
        int qIdx = manager.CurrentQuestionIndex - 1;
        if (manager.FreelineUserAnswerPoints[lineColor].Count > 0)
        {
            AnswerWeightCalc(lineColor);
            List<Vector2> userLinesPointList = new List<Vector2>(); //ユーザー回答線データ(設問に対して一線のみ引ける場合)
            for (int j = 0; j < manager.FreelineUserAnswerPoints[lineColor].Count; j++)
            {
                float x1 = manager.FreelineUserAnswerPoints[lineColor][j].x;
                // User y is negated here; the area tests negate it again before the
                // point-in-polygon check, while model points keep their sign.
                float y1 = -manager.FreelineUserAnswerPoints[lineColor][j].y;//Y軸反転
                userLinesPointList.Add(new Vector2(x1, y1));
            }
            Vector3 centerPoint;
            if (manager.CorrectShapeCenterPoints.Count > lineColor)
            {
                if (manager.CorrectShapeCenterPoints[lineColor].Count > 0)
                {
                    centerPoint = manager.CorrectShapeCenterPoints[lineColor][0] * compPercentage;
                }
            }
            List<List<Vector2>> correctShapePointList = new List<List<Vector2>>();//正解領域
            // Area polygons, model points and passing points are all scaled by compPercentage so
            // they match the user stroke's scale; a missing or empty area list leaves the
            // corresponding list empty.
            if (manager.CorrectShapePoints.Count > lineColor)
            {
                if (manager.CorrectShapePoints[lineColor].Count > 0)
                {
                    foreach (List<Vector2> shapePointList in manager.CorrectShapePoints[lineColor])
                    {
                        List<Vector2> correctShapeTmpList = new List<Vector2>();
                        foreach (Vector2 tmpPointList in shapePointList)
                        {
                            correctShapeTmpList.Add(tmpPointList * compPercentage);
                        }
                        correctShapePointList.Add(correctShapeTmpList);
                    }
                }
            }
            //不正解判定箇所のポイントリストを作成（不要な可能性あり）
            List<List<Vector2>> inCorrectShapePointList = new List<List<Vector2>>();//不正解領域
            if (manager.IncorrectShapePoints.Count > lineColor)
            {
                if (manager.IncorrectShapePoints[lineColor].Count > 0)
                {
                    foreach (List<Vector2> shapePointList in manager.IncorrectShapePoints[lineColor])
                    {
                        List<Vector2> incorrectShapeTmpList = new List<Vector2>();
                        foreach (Vector2 tmpPointList in shapePointList)
                        {
                            incorrectShapeTmpList.Add(tmpPointList * compPercentage);
                        }
                        inCorrectShapePointList.Add(incorrectShapeTmpList);
                    }
                }
            }
            //模範解答の点を入れるリストの用意
            List<Vector2> freelineModelAnswerPointList = new List<Vector2>(); //模範解答データ
            // The model answer needs at least two points: its first and last points are indexed
            // below, and WeightedAverageJudge needs at least one segment.
            foreach (Vector2 amp in manager.FreelineModelAnswersPoints[lineColor])
            {
                freelineModelAnswerPointList.Add(amp * compPercentage);
            }
            List<Vector2> passPointList = new List<Vector2>(); //通過点リスト
            foreach (Vector2 pps in manager.EachPassingPoints[lineColor])
            {
                passPointList.Add(pps * compPercentage);
            }
            Vector2 userLineStartPoint, userLineEndPoint;
            // Only the first and last user points define start, end and direction; a one-point
            // stroke gives the same point for both.
            userLineStartPoint = new Vector2(userLinesPointList[0].x, userLinesPointList[0].y); //ユーザー線の始点
            userLineEndPoint = new Vector2(userLinesPointList[(userLinesPointList.Count - 1)].x, userLinesPointList[(userLinesPointList.Count - 1)].y); //ユーザー線の終点
            Vector2 userLineDirection = PointToOtherPointVector(userLineStartPoint.x, userLineStartPoint.y, userLineEndPoint.x, userLineEndPoint.y);//ユーザー線の向き
            Vector2 modelAnswerStartPoint, modelAnswerEndPoint;
            modelAnswerStartPoint = new Vector2(freelineModelAnswerPointList[0].x, freelineModelAnswerPointList[0].y); //模範解答の始点
            modelAnswerEndPoint = new Vector2(freelineModelAnswerPointList[freelineModelAnswerPointList.Count - 1].x, freelineModelAnswerPointList[freelineModelAnswerPointList.Count - 1].y); //模範解答の終点
            Vector2 modelAnswerDirection = PointToOtherPointVector(modelAnswerStartPoint.x, modelAnswerStartPoint.y, modelAnswerEndPoint.x, modelAnswerEndPoint.y);//模範解答の向き
            bool isLoop = IsFreelineModelAnswerLoop(modelAnswerStartPoint, modelAnswerEndPoint);//模範解答のループ判定
            int modelAnswerPointsCountNum = freelineModelAnswerPointList.Count;//模範解答の点の数
            int userLinesPointListCountNum = userLinesPointList.Count;//
            bool passFlag = false;//通過判定格納
            bool wadFlag = false;//重み付き判定格納
            bool userLineLoopFlag = false;//ユーザー線ループ判定
            bool isInnerCorrectFlag = false;//正解領域判定
            bool modelLinePassFlag = false;//通過判定格納
            bool startEndCalcFlag = false;//始点終点判定

            wadFlag = WeightedAverageJudge(userLinesPointListCountNum, modelAnswerPointsCountNum, freelineModelAnswerPointList, userLinesPointList);//点の間引きと判定関数に送る処理

            // An open model line makes the loop check pass outright; a closed one requires the
            // user's ends to meet within userLineStartEndThreshold.
            if (isLoop)
            {
                userLineLoopFlag = LoopUserLineStartEndDiffCheck(userLineStartPoint, userLineEndPoint);
            }
            else
            {
                userLineLoopFlag = true;
            }
            //正解領域判定
            if (correctShapePointList.Count > 0)
            {
                // With a correct area, every user point must lie in the first area and 70% of
                // model points must be reached with a 20-unit radius. Without one, the area test
                // passes and 80% or 90% of model points must be reached with a 12-unit radius.
                isInnerCorrectFlag = IsUserLineSurroundedCorrectArea(userLinesPointList, correctShapePointList);
                modelLinePassFlag = ModelLinePointPassingJudge(lineColor, userLinesPointList, freelineModelAnswerPointList, "correct_area");
            }
            else if (correctShapePointList.Count == 0)
            {
                isInnerCorrectFlag = true;
                modelLinePassFlag = ModelLinePointPassingJudge(lineColor, userLinesPointList, freelineModelAnswerPointList, "model_line");
            }
            // Required passing points are checked only when the question asks for them; otherwise
            // the flag passes.
            if (manager.IsPassingPointJudge[lineColor])
            {
                passFlag = RequirePointPassingJudge(lineColor, userLinesPointList, passPointList, "require_point");
            }
            else
            {
                passFlag = true;
            }
            // With line direction ignored, the endpoint check is skipped and passes.
            if (!manager.IgnoreLineDirectionFlag[lineColor])
            {
                startEndCalcFlag = StartEndJudgeProcess(lineColor, modelAnswerStartPoint, modelAnswerEndPoint, userLineStartPoint, userLineEndPoint);//模範解答とユーザー回答の始点終点に対する判定
            }
            else
            {
                startEndCalcFlag = true;
            }
            // The line is correct only when the area test and all five other flags hold; for
            // example, a stroke inside the area that misses one required point is judged false.
            if (isInnerCorrectFlag)
            {
                if (wadFlag && userLineLoopFlag && modelLinePassFlag && passFlag && startEndCalcFlag)
                {
                    manager.JudgementResultList[qIdx][0][lineColor] = true;
                }
                else
                {
                    manager.JudgementResultList[qIdx][0][lineColor] = false;
                }
            }
            else
            {
                manager.JudgementResultList[qIdx][0][lineColor] = false; //正解領域内判定によるfasle
            }
            // An incorrect area overrides any earlier result: a single user point inside any
            // incorrect area makes the result false.
            if (inCorrectShapePointList.Count > 0)
            {
                if (IsUserLineSurroundedIncorrectArea(userLinesPointList, inCorrectShapePointList))
                {
                    manager.JudgementResultList[qIdx][0][lineColor] = false; //不正解領域内判定によるfasle
                }
            }
            userLinesPointList = null;
            correctShapePointList = null;
            inCorrectShapePointList = null;
            freelineModelAnswerPointList = null;
            passPointList = null;
        }
    }

    //ユーザー線の作画で一筆書きとする（3.07 審議の結果一筆書きに確定）
    //模範解答のループチェック
    private bool IsFreelineModelAnswerLoop(Vector2 startPoint, Vector2 endPoint)
    {
        // Treats the model answer as a loop when its first and last points are equal under Unity's
        // Vector2 equality, which tolerates only a tiny difference.
        bool flag = false;
        if (startPoint == endPoint)
        {
            flag = true;
        }
        return flag;
    }

    //<関数名>PassingCalc 通過判定をする（通過点をとおっているかどうか）
    public bool[] PassingCalc(int lineColor, List<Vector2> userLines, List<Vector2> passingPoints, string type)
    {
        int qIdx = manager.CurrentQuestionIndex;
        // Returns one flag per passing point, true when any user segment comes near it. Each
        // segment is treated as a circle with the segment as its diameter, and the point passes
        // when that circle touches or overlaps a circle of the type's radius around the point. A
        // stroke with one point has no segments, so every flag stays false.
        bool[] passingFlag = new bool[passingPoints.Count];
        float passingPointRadius = PassingPointRadius(lineColor, type); //通過判定radius

        for (int i = 0; i < passingPoints.Count; i++)
        {
            Vector2 passingPoint = new Vector2(passingPoints[i].x, passingPoints[i].y); //第i通過領域です。
            for (int j = 1; j < userLines.Count; j++)
            {
                Vector2 userPoint = new Vector2(userLines[j].x, userLines[j].y); //ユーザーの回答です。
                Vector2 beforeUserPoint = new Vector2(userLines[j - 1].x, userLines[j - 1].y); //一個前のユーザーの回答です。
                float userAnswerRadius = (Vector2.Distance(beforeUserPoint, userPoint)) / 2; //ユーザー図を補完するのに必要な円の半径です。
                float passingRadius = Vector2.Distance(new Vector2((beforeUserPoint.x + userPoint.x) / 2, (beforeUserPoint.y + userPoint.y) / 2), passingPoint); //ユーザー図を補完する中心点と、通過点の距離です。
                // Example: segment (0,0)-(10,0) gives centre (5,0) and radius 5; a passing point
                // at (5,15) with radius 12 is 15 away, and 5 + 12 = 17 is at least 15, so it
                // passes.
                if (userAnswerRadius + passingPointRadius >= passingRadius)
                {
                    passingFlag[i] = true; //通過判定を格納
                }
            }
        }
        return passingFlag;
    }
    //通過点半径を取得してその半径で通過判定
    private float PassingPointRadius(int lineColor, String type)
    {
        // Radius around each target point: 20 for correct-area coverage and 12 for model-line
        // coverage. Required points get 7, 12 or 20 for shape size 1, 2 or 3, and 12 for any other
        // size; an unknown type also gets 12.
        float radius = 12f;
        /*通過判定の調整部分*/
        if (type == "correct_area")
        {
            return 20f;
        }
        else if (type == "require_point")
        {
            switch (manager.PassingPointShapeSizes[lineColor])
            {
                case 1:
                    return 7f;
                case 2:
                    return 12f;
                case 3:
                    return 20f;
                default:
                    return 12f;
            }
        }
        else if (type == "model_line")
        {
            return 12f;
        }
        //通過判定調整部分終わり
        return radius;
    }
    //必須通過点判定
    private bool RequirePointPassingJudge(int lineColor, List<Vector2> userLines, List<Vector2> passingPoints, string type)
    {
        bool isRequirePassPoint = false;
        // Every required point must be passed; with no required points, a count of 0 equals 0 and
        // the check passes.
        if (PassingCalc(lineColor, userLines, passingPoints, type).Count(value => value == true) == passingPoints.Count)
        {
            isRequirePassPoint = true;
        }
        return isRequirePassPoint;
    }
    //モデル線通過点判定
    private bool ModelLinePointPassingJudge(int lineColor, List<Vector2> userLines, List<Vector2> modelLines, string type)
    {
        bool isRequirePassPoint = false;
        var filtedArray = PassingCalc(lineColor, userLines, modelLines, type).Count(value => value == true);
        // Share of model points reached: 8 of 10 gives 0.8, which meets the 0.8 model-line
        // threshold but fails the 0.9 used for the default weight level.
        float calcData = ((float)(filtedArray) / modelLines.Count);
        if (type == "correct_area")
        {
            if (calcData >= passingThresholdForCorrectArea)
            {
                isRequirePassPoint = true;
            }
        }
        else
        {
            if (calcData >= passingThreshold)
            {
                isRequirePassPoint = true;
            }
        }
        return isRequirePassPoint;
    }
    //ループしているユーザー回答の始点終点の距離が開いていないか判定
    private bool LoopUserLineStartEndDiffCheck(Vector2 startPoint, Vector2 endPoint)
    {
        bool isLoop = false;
        Vector3 startPointVec3 = new Vector3(startPoint.x, startPoint.y, 0f);
        Vector3 endPointVec3 = new Vector3(endPoint.x, endPoint.y, 0f);
        // The Vector3 values convert implicitly to Vector2, dropping z, which is 0 anyway.
        float diff = GetTheDifferenceBetweenTwoPoints(startPointVec3, endPointVec3);
        // For a closed model line the user's ends must be at most userLineStartEndThreshold apart:
        // 50 for weight levels 1 to 3 and 200 otherwise.
        if (diff <= userLineStartEndThreshold)
        {
            isLoop = true;
        }
        return isLoop;
    }
    //ベクトルの長さが一定以下かどうかの判定
    private bool MagnitudeJudgement(Vector2 userLine, Vector2 modelLine)
    {
        // True when the two vectors' lengths differ by at most lengthDiffThreshold: lengths 250
        // and 320 differ by 70 and pass at the threshold of 100.
        bool isMagnitudeDiff = false;
        float calcUserLine = userLine.magnitude;
        float calcModelLine = modelLine.magnitude;
        if (Mathf.Abs(calcUserLine - calcModelLine) <= lengthDiffThreshold)
        {
            isMagnitudeDiff = true;
        }
        return isMagnitudeDiff;
    }

    //重み付き判定
    private bool WeightedAverageJudge(int userPointCount, int modelPointCount, List<Vector2> modelPoints, List<Vector2> userPoints)
    {
        // Measures each user point's shortest distance to the model polyline. It averages those
        // distances, weighted by the user's step lengths, and passes when the average is below
        // referenceNum.
        bool flag = false;
        float[] userPointToLine = new float[userPointCount];
        //ユーザーが書いたポイントから、modelLine（模範解答）の始点から終点までの垂直距離を求める
        for (int i = 0; i < userPointCount; i++)
        {
            // One entry per model segment; with fewer than two model points this array is empty,
            // and GetMinimumValue's read of its first element throws.
            float[] userPointToModelLine = new float[modelPointCount - 1];//ユーザーの解答と模範解答の最短距離を求めるためにはmodelpointcount-1 = 直線数だけ用意するだけで十分なはず
            for (int j = 0; j < modelPointCount - 1; j++)
            {
                Vector2 modelStartPoint = new Vector2(modelPoints[j].x, modelPoints[j].y); //模範解答線 始点
                Vector2 modelEndPoint = new Vector2(modelPoints[j + 1].x, modelPoints[j + 1].y);//模範解答線 終点
                Vector2 userPoint = new Vector2(userPoints[i].x, userPoints[i].y);//ユーザー線
                Vector2 directSS = modelEndPoint - modelStartPoint; //始点から終点方向ベクトル
                Vector2 directSUP = userPoint - modelStartPoint; //始点からユーザーポイント方向べくとる
                Vector2 directEndToStart = modelStartPoint - modelEndPoint; //終点から始点方向べくとる
                Vector2 directEndToUser = userPoint - modelEndPoint; //終点からユーザーポイント方向べくとる
                float computeFloat = 0f;
                // The normal is built from the segment direction. A segment with y equal to 0
                // leaves x at 0, so the normal is (0, dx). When y is below 0, -y is used as well,
                // and the result is then normalized.
                if (0f < directSS.y)
                {
                    computeFloat = directSS.y * -1;
                }
                if (directSS.y < 0f)
                {
                    computeFloat = directSS.y * -1;
                }
                // The resulting vector is (-dy, dx) in every case, which is perpendicular to the
                // segment, so its normalized dot product with the start-to-user vector is the
                // distance to the segment's line; z is dropped when it is passed as a Vector2.
                Vector3 directVector3 = new Vector3(computeFloat, directSS.x, 0f);
                userPointToModelLine[j] = GetInnerProduct(directSS, directSUP, directEndToStart, directEndToUser, directVector3);
            }
            // Keeps the distance to the nearest model segment.
            userPointToLine[i] = GetMinimumValue(userPointToModelLine); //最小値
        }
        float linesWAvg = (CalculateWeightedAverageOfLine(userPoints, userPointToLine));//重みの計算

        userPointToLine = null;
        // The test is strictly below, so an average equal to referenceNum fails. If every user
        // step has zero length, the weight sum is 0, the average is NaN and the comparison fails.
        if (linesWAvg < referenceNum)
        {
            flag = true;
        }
        else
        {
            flag = false;
        }
        return flag;
    }

    //内積を取る
    private float GetInnerProduct(Vector2 directSS, Vector2 directSUP, Vector2 directEndToStart, Vector2 directEndToUser, Vector2 directVector3)
    {
        // Distance from the user point to one model segment. It is the perpendicular distance when
        // the point projects between the ends, the distance to the start when the point lies
        // behind the start, and the distance to the end when it lies past the end. Example: for
        // segment (0,0)-(10,0), point (4,3) gives 3 and point (-3,4) gives 5.
        float innerProduct = 0f;
        if ((0f < Vector2.Dot(directSS, directSUP)) && 0f < Vector2.Dot(directEndToStart, directEndToUser))
        {
            innerProduct = Mathf.Abs(Vector2.Dot(directVector3.normalized, directSUP));
        }
        if (Vector2.Dot(directSS, directSUP) < 0f)
        {
            innerProduct = directSUP.magnitude;
        }
        if (Vector2.Dot(directEndToStart, directEndToUser) < 0f)
        {
            innerProduct = directEndToUser.magnitude;
        }
        return innerProduct;
    }
    //最小値を取る
    private float GetMinimumValue(float[] calcArray)
    {
        // Returns the smallest element; the array must not be empty.
        float minValue = calcArray[0];
        for (int k = 0; k < calcArray.Length; k++)
        {
            if (calcArray[k] < minValue)
            {
                minValue = calcArray[k];
            }
        }
        return minValue;
    }

    //重みの計算
    float CalculateWeightedAverageOfLine(List<Vector2> userPoints, float[] minValueArray)
    {
        // Builds the weights from the user's step lengths and returns the sum of weights[j] *
        // minValueArray[j] / weight. Only the first num - 1 weights are set, so the last point's
        // distance always counts with weight 0. Example: steps of 0.03 and 0.1 give weights 3, 9,
        // 0 and a sum of 12; distances 10, 20, 5 then give 30/12 + 180/12 = 17.5.
        float wfloat = 0;
        int num = userPoints.Count;
        Vector3 beforePosition = new Vector3(userPoints[0].x, userPoints[0].y, 0f);
        weights = new float[num];//weights.Lengthは0
        weight = 0;
        for (int i = 1; i < num; i++)
        {
            Vector3 currentPosition = new Vector3(userPoints[i].x, userPoints[i].y, 0f);
            // Both branches pass points i-1 and i, since beforePosition is point 0.
            if (i == 1)
            {
                Weighting(beforePosition, currentPosition, i);
            }
            else
            {
                Vector3 lastPosition = new Vector3(userPoints[i - 1].x, userPoints[i - 1].y, 0f);
                Weighting(lastPosition, currentPosition, i);
            }
        }
        for (int j = 0; j < num; j++)
        {
            wfloat += weights[j] * minValueArray[j] / weight;

        }
        return wfloat;
    }

    //距離が近い点は重み付け
    //ユーザーが解答した線分の始点から終点の間で
    //ユーザーの解答点と解答点の距離が近いほど重みをつけます
    void Weighting(Vector3 beforePosition, Vector3 currentPosition, int i)
    {
        // Sets weights[i-1] and adds to weight according to the step length d: 1 for 0 < d <=
        // 0.02, 3 up to 0.04, 5 up to 0.06, 7 up to 0.08 and 9 above that, so longer steps weigh
        // more. A zero-length step adds nothing and leaves its weight at 0.
        if (0f < Vector3.Distance(beforePosition, currentPosition) && Vector3.Distance(beforePosition, currentPosition) <= 0.02f)
        {
            weight += 1;
            weights[i - 1] = 1f;
        }
        if (0.02000001f < Vector3.Distance(beforePosition, currentPosition) && Vector3.Distance(beforePosition, currentPosition) <= 0.040f)
        {
            weight += 3;
            weights[i - 1] = 3f;
        }
        if (0.04000001f < Vector3.Distance(beforePosition, currentPosition) && Vector3.Distance(beforePosition, currentPosition) <= 0.060f)
        {
            weight += 5;
            weights[i - 1] = 5f;
        }
        if (0.06000001f < Vector3.Distance(beforePosition, currentPosition) && Vector3.Distance(beforePosition, currentPosition) <= 0.080f)
        {
            weight += 7;
            weights[i - 1] = 7f;
        }
        if (0.08000001f < Vector3.Distance(beforePosition, currentPosition))
        {
            weight += 9;
            weights[i - 1] = 9f;
        }
    }

    //始点終点方向の判定
    private bool StartEndJudgeProcess(int lineColor, Vector2 startModelPoint, Vector2 endModelPoint, Vector2 startUserPoint, Vector2 endUserPoint)
    {
        // Passes when any user endpoint is within referencePoint of any model endpoint. The first
        // call pairs start with start and end with end, the second pairs start with end and end
        // with start, and each call accepts either of its two pairs.
        int qIdx = manager.CurrentQuestionIndex;
        bool StartEndPointFlag = false; //始点終点の判定格納
        float modelStartUserPointDiff = 0f;
        float modelEndUserEndDiff = 0f;
        float modelStartUserEndDiff = 0f;
        float modelEndUserPointDiff = 0f;
        modelStartUserPointDiff = GetTheDifferenceBetweenTwoPoints(startModelPoint, startUserPoint);
        modelEndUserEndDiff = GetTheDifferenceBetweenTwoPoints(endModelPoint, endUserPoint);
        modelStartUserEndDiff = GetTheDifferenceBetweenTwoPoints(endModelPoint, startUserPoint);
        modelEndUserPointDiff = GetTheDifferenceBetweenTwoPoints(startModelPoint, endUserPoint);
        bool flag1 = StartEndJudge(modelStartUserPointDiff, modelEndUserEndDiff);
        StartEndPointFlag = StartEndJudge(modelStartUserEndDiff, modelEndUserPointDiff);

        return flag1 || StartEndPointFlag;
    }
    // モデルポイントのスタートユーザポイント距離とモデルポイントのエンドユーザーポイント距離チェック

    private bool StartEndJudge(float startPointDistance, float endPointDistance)
    {
        bool start = false; //true...始点始点方向
        bool end = false; //true...終点終点方向
        // Example with referencePoint 28: distances of 20 and 40 pass, while 30 and 30 fail.
        if (startPointDistance <= referencePoint)
        {
            start = true;
        }
        if (endPointDistance <= referencePoint)
        {
            end = true;
        }
        return start || end;
    }
    //float型の例外判定
    private bool IsFloatValueException(float value)
    {
        // True for infinities and NaN, which GetAngle yields when the tested point lies on a
        // polygon vertex.
        bool flag = false;
        if (float.IsInfinity(value) || float.IsNegativeInfinity(value) || float.IsNaN(value))
        {
            flag = true;
        }
        return flag;
    }
    //線≠交差判定
    private bool IsLineSegmentsVertical(Vector2 modelStartPoint, Vector2 modelEndPoint, Vector2 userStartPoint, Vector2 userEndPoint)
    {
        // Cross-product straddle test. It returns false when both user endpoints lie strictly on
        // one side of the model segment's line, or both model endpoints lie strictly on one side
        // of the user segment's line. Otherwise it returns true, which covers crossing, touching
        // and collinear cases. ct is reused for the second test.
        bool flag = true;
        float cs = (modelStartPoint.x - modelEndPoint.x) * (userStartPoint.y - modelStartPoint.y) -
                 (modelStartPoint.y - modelEndPoint.y) * (userStartPoint.x - modelStartPoint.x);
        float ct = (modelStartPoint.x - modelEndPoint.x) * (userEndPoint.y - modelStartPoint.y) -
                   (modelStartPoint.y - modelEndPoint.y) * (userEndPoint.x - modelStartPoint.x);
        if (cs * ct > 0)
        {
            flag = false;
        }
        float cs2 = (userStartPoint.x - userEndPoint.x) * (modelStartPoint.y - userStartPoint.y) -
                  (userStartPoint.y - userEndPoint.y) * (modelStartPoint.x - userStartPoint.x);
        ct = (userStartPoint.x - userEndPoint.x) * (modelEndPoint.y - userStartPoint.y) -
                   (userStartPoint.y - userEndPoint.y) * (modelEndPoint.x - userStartPoint.x);
        if (cs2 * ct > 0)
        {
            flag = false;
        }
        return flag;
    }
    //判定チェックに使用
    public bool IsUserAllPointsVerticalToTargetPoints(List<Vector2> userPoints, List<Vector2> targetPoints)
    {
        // True when every user segment passes IsLineSegmentsVertical against at least one target
        // segment; a user list with one point has no segments, so 0 equals 0 and it returns true.
        bool flag = false;
        int UVCheckCnt = 0;
        for (int uc = 0; uc < userPoints.Count - 1; uc++)
        {
            Vector2 userStartPoint = new Vector2(userPoints[uc].x, userPoints[uc].y);
            Vector2 userEndPoint = new Vector2(userPoints[uc + 1].x, userPoints[uc + 1].y);
            int tcnt = 0;
            for (int sc = 0; sc < targetPoints.Count - 1; sc++)
            {
                Vector2 modelStartPoint = new Vector2(targetPoints[sc].x, targetPoints[sc].y);
                Vector2 modelEndPoint = new Vector2(targetPoints[sc + 1].x, targetPoints[sc + 1].y);
                if (IsLineSegmentsVertical(modelStartPoint, modelEndPoint, userStartPoint, userEndPoint))
                {
                    tcnt++;
                }
            }
            if (tcnt > 0)
            {
                UVCheckCnt++;
            }
        }
        if (UVCheckCnt == userPoints.Count - 1)
        {
            flag = true;
        }
        return flag;
    }
    //ユーザー線が不正解領域に入っているか
    private bool IsUserLineSurroundedIncorrectArea(List<Vector2> userLines, List<List<Vector2>> targetAreas)
    {
        // Returns true when any user point lies in any target area; the break ends only the inner
        // loop, which does not change the result.
        bool flag = false;
        for (int i = 0; i < userLines.Count; i++)
        {
            // Negates y again, undoing the flip made in AnswerJudge, so the point keeps its
            // original y sign, as the area vertices do.
            Vector3 fixY = new Vector3(userLines[i].x, -userLines[i].y, 0f);
            for (int j = 0; j < targetAreas.Count; j++)
            {
                if (PointInTargetArea(fixY, targetAreas[j]))
                {
                    flag = true;
                    break;
                }
            }
        }
        return flag;
    }
    //ユーザー線が正解領域に囲まれているか
    private bool IsUserLineSurroundedCorrectArea(List<Vector2> userLines, List<List<Vector2>> targetAreas)
    {
        // Only the first correct area is tested, and every user point must lie in it; one point
        // outside makes the result false.
        bool flag = false;
        int passCounter = 0;
        if (targetAreas.Count > 0)
        {
            for (int i = 0; i < userLines.Count; i++)
            {
                Vector3 fixY = new Vector3(userLines[i].x, -userLines[i].y, 0f);
                if (PointInTargetArea(fixY, targetAreas[0]))
                {
                    passCounter += 1;
                }
            }
            if (passCounter == userLines.Count)
            {
                flag = true;
            }
        }
        return flag;
    }

    //正解領域の判定用に使用
    public bool PointInTargetArea(Vector2 userPoint, List<Vector2> targetArea)
    {
        // Winding-angle test: sums the signed angles that the polygon's edges subtend at the
        // point, and treats a total magnitude above 350 degrees as inside. Edges run from each
        // vertex to the next, so the closing edge counts only when the last vertex repeats the
        // first. Example: a closed square around the point gives four 90-degree angles, 360 in
        // total, while a point outside sums to about 0.
        bool areaFlag = false;
        float angleSum = 0f;
        for (int j = 0; j < targetArea.Count - 1; j++)
        {
            Vector3 P01 = new Vector3(userPoint.x, userPoint.y, 0f);
            Vector3 P02 = new Vector3(targetArea[j].x, targetArea[j].y, 0f);
            Vector3 P03 = new Vector3(targetArea[j + 1].x, targetArea[j + 1].y, 0f);

            Vector3 P012 = new Vector3(P02.x - P01.x, P02.y - P01.y, P02.z - P01.z);
            Vector3 P013 = new Vector3(P03.x - P01.x, P03.y - P01.y, P03.z - P01.z);

            float tmpAngle = GetAngleWithSign(P012, P013);
            // NaN or infinite angles are skipped so they do not spoil the sum.
            if (!IsFloatValueException(tmpAngle))
            {
                angleSum = angleSum + tmpAngle;
            }
        }
        if (Mathf.Abs(angleSum) > SURROUNDED_JUDGE_ANGLE)
        {
            areaFlag = true;
        }
        return areaFlag;
    }

    //符号付きの角度差を求める
    private float GetAngleWithSign(Vector3 oa, Vector3 ob)
    {
        // Gives the unsigned angle the sign of the cross product's z; a z of zero counts as
        // negative.
        float angleFloat = 0f;
        angleFloat = GetAngle(oa, ob);
        if (GetSign(oa, ob) > 0f)
        {
            angleFloat = Mathf.Abs(angleFloat);
        }
        else
        {
            angleFloat = -angleFloat;
        }
        return angleFloat;
    }

    //領域判定部分
    //スカラー積（点積）→2つのベクトルの長さと、それらの間の角度から求められる
    private float GetAngle(Vector3 oa, Vector3 ob)
    {
        // Unsigned angle in degrees between the vectors' x-y parts, from 0 to 180, computed as the
        // acos of the normalized dot product; a zero-length vector gives NaN.
        float t = oa.x * ob.x + oa.y * ob.y;
        float l = Mathf.Sqrt(Mathf.Pow(oa.x, 2f) + Mathf.Pow(oa.y, 2f)) * Mathf.Sqrt(Mathf.Pow(ob.x, 2f) + Mathf.Pow(ob.y, 2f));
        return (Mathf.Acos((t / l)) * Mathf.Rad2Deg);
    }
    //ベクトル積（外積）→ユーザーがつくった線とモデル線が向きが逆向きかどうか
    private float GetSign(Vector3 oa, Vector3 ob)
    {
        // z of the cross product, which is positive when ob lies counter-clockwise of oa.
        return Vector3.Cross(oa, ob).z;
    }

    private void WatchLineRenderer(Vector2 startPoint, Vector2 endPoint)
    {
        // Draws a red two-point line from startPoint to endPoint by instantiating a LineRenderer
        // prefab under this object, in local space at z -1 with width 0.1.
        GameObject prefab = Instantiate(Resources.Load("Prefabs/Study/LineRendererObject")) as GameObject;  //生成したプレハブオブジェクトのゲームオブジェクト
        prefab.name = "LineRendererObject";
        prefab.transform.SetParent(this.gameObject.transform, false);//配置

        LineRenderer lineR = prefab.GetComponent<LineRenderer>(); //生成したプレハブオブジェクトのLineRendererインスタンスを取得
        lineR.positionCount = 2;

        Vector3[] v = new Vector3[2];

        v[0] = new Vector3(startPoint.x, startPoint.y, -1f);
        v[1] = new Vector3(endPoint.x, endPoint.y, -1f);

        lineR.SetPositions(v);
        lineR.loop = false;
        lineR.useWorldSpace = false;

        float lineWidth = 0.1f;
        lineR.startWidth = lineWidth;
        lineR.endWidth = lineWidth;

        lineR.material.color = Color.red;
    }

    private void OnDestroy()
    {
        writeLineArray = null;
        manager = null;
        controller = null;
        freelineAnswerImage = null;
        parent = null;
        s = null;
    }
}
