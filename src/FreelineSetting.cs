/*
 * Builds per-pen free-line answer data on the shared Manager from one answer field, using the
 * Controller in the scene for counting, color codes and editor-to-screen conversion.
 * InitFreelineValue must run first for the field: it sizes the per-pen arrays to the pen count and
 * empties every per-pen list. SetFreelineData then appends exactly one entry per color to each
 * list and writes into the arrays by color index, so list index and array index refer to the same
 * pen. Both methods act only on the first answer field (index 0) of type "F". Area geometry
 * becomes point lists through GetShapePoints and a shape code through GetShapeTypeInteger.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class FreelineSetting : MonoBehaviour
{
    Manager manager;
    Controller c;
    // エディター画面のサイズ
    const float EditCanvasWidth1 = 665f;
    const float EditCanvasHeight1 = 330f;
    /// <summary>
    /// Caps correct_line and correct_area at one per color; later ones of that type are skipped,
    /// while incorrect_area has no cap.
    /// </summary>
    private const int MAX_SHAPE_COUNT = 1;

    private void Awake()
    {
        // FindObjectOfType returns null when no such component is active, and every later call
        // through manager or c would then throw NullReferenceException.
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }
    //Freelineの基本の設定
    public void InitFreelineValue(AnswerFields a, int aIdx)
    {
        string answerType = a.type;
        // Calling this again with index 0 discards all data built by an earlier SetFreelineData.
        if (aIdx == 0 && answerType == "F")
        {
            // The arrays below are sized by this count and indexed by color index in
            // SetFreelineData, so the field must not have more colors than this count.
            int penCount = c.EachTypeAnswersCount(a, false, false);
            
            manager.PenCount = penCount;
            // 回答フィールド数も設定
            manager.FreelineAnswerFieldCount = penCount;

            // New arrays start at false and 0, which is what a color keeps when it has no
            // correct_line.
            manager.IgnoreLineDirectionFlag = new bool[manager.PenCount];
            manager.PenColor = new List<string>();
            manager.FreelineModelLinesWeight = new int[manager.PenCount];
            manager.PassingPointShapeSizes = new int[manager.PenCount];
            // Only reset here; nothing in this class fills the user answer points.
            manager.FreelineUserAnswerPoints = new Dictionary<int, List<Vector2>>();
            manager.EachPassingPoints = new List<List<Vector2>>();
            manager.IsPassingPointJudge = new List<bool>();

            manager.FreelineModelAnswersPoints = new List<List<Vector2>>();
            manager.CorrectShapePoints = new List<List<List<Vector2>>>();
            manager.ShapeTypesList = new List<List<int>>();

            manager.CorrectShapeCenterPoints = new List<List<Vector2>>();
            manager.CorrectShapeSizes = new List<List<Vector2>>();
            manager.IncorrectShapeCenterPoints = new List<List<Vector2>>();
            manager.IncorrectShapeSizes = new List<List<Vector2>>();

            manager.IncorrectShapePoints = new List<List<List<Vector2>>>();
        }
    }
    public void SetFreelineData(AnswerFields answerField, int aIdx)
    {
        string answerType = answerField.type;
        if (aIdx == 0 && answerType == "F")
        {
            // Unlike the per-pen data, the image counter below is never reset here, so it grows
            // once per "F" field that has an image.
            manager.FreelineSelfGradeFlag = c.IsSelfGradeSmallQuestion(answerField, answerType);

            if (!string.IsNullOrEmpty(answerField.image))
            {
                manager.SumQuestionImageCount++;
            }

            int defaultImageIndex = manager.CurrentQuestionIndex;
            var answerColors = answerField.colors;
            for (int i = 0; i < answerColors.Count; i++)
            {
                var answers = answerColors[i].answers;
                // CurrentQuestionIndex is 1-based here: question 1 reads DefaultImageIds[0]. The
                // same image is looked up on every pass of the color loop.
                string defaultImageId = manager.DefaultImageIds[defaultImageIndex - 1];
                // The pair holds height at 0 and width at 1, while the Controller calls below take
                // width before height.
                var imageHightAndWidth = c.ImageHightAndWidth(defaultImageId);
                float defaultImageHeight = imageHightAndWidth[0];
                float defaultImageWidth = imageHightAndWidth[1];

                manager.PenColor.Add(c.GetPenColorCode(answerColors[i].color));

                // Stays empty when the color has no correct_line, but is still added below so
                // FreelineModelAnswersPoints keeps one entry per color.
                List<Vector2> generatedLine = new List<Vector2>();
                List<List<Vector2>> correctShapePoints = new List<List<Vector2>>();
                List<List<Vector2>> incorrectShapePoints = new List<List<Vector2>>();
                List<int> shapeTypes = new List<int>();

                // Adding empty lists first makes [i] valid in the area branches; this holds only
                // because InitFreelineValue emptied these lists, leaving exactly i entries before
                // this pass.
                manager.CorrectShapeCenterPoints.Add(new List<Vector2>());
                manager.CorrectShapeSizes.Add(new List<Vector2>());
                manager.IncorrectShapeCenterPoints.Add(new List<Vector2>());
                manager.IncorrectShapeSizes.Add(new List<Vector2>());

                int correctShapesCount = 0;
                int correctAreaCount = 0;

                // answerの配列からgeomを取り出し
                for (int j = 0; j < answers.Count; j++)
                {
                    Answers answer = answers[j];
                    Geom geom = answer.geom;
                    string type = answer.type;

                    // type="correct_line"　の場合
                    if (type == "correct_line" && correctShapesCount < MAX_SHAPE_COUNT)
                    {
                        // 線を作成
                        generatedLine = c.LineComponent(geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);

                        //線を引く向きの無視を判定するメソッド
                        if (geom.points.Count > 0)
                        {
                            // Raw editor coordinates are compared, not converted ones; a line
                            // ending where it starts (a closed loop) can be drawn either way.
                            // Unity's Vector2 equality tolerates very small differences.
                            var _startPoint = new Vector2(geom.points[0].x, geom.points[0].y);
                            var _endPoint = new Vector2(geom.points[geom.points.Count - 1].x, geom.points[geom.points.Count - 1].y);
                            if (_startPoint == _endPoint)
                            {
                                manager.IgnoreLineDirectionFlag[i] = true;
                            }
                            else
                            {
                                manager.IgnoreLineDirectionFlag[i] = false;
                            }
                        }
                        else
                        {
                            manager.IgnoreLineDirectionFlag[i] = false;
                        }

                        // 通過点の大きさ情報を保存
                        if (answerColors[i].passing_points_size == "small")
                        {
                            manager.PassingPointShapeSizes[i] = 1;
                        }
                        else if (answerColors[i].passing_points_size == "medium")
                        {
                            manager.PassingPointShapeSizes[i] = 2;
                        }
                        else if (answerColors[i].passing_points_size == "large")
                        {
                            manager.PassingPointShapeSizes[i] = 3;
                        }

                        // 理想線の太さ情報を保存
                        if (answer.stroke_width == "thin")
                        {
                            manager.FreelineModelLinesWeight[i] = 1;
                        }
                        else if (answer.stroke_width == "medium")
                        {
                            manager.FreelineModelLinesWeight[i] = 2;
                        }
                        else if (answer.stroke_width == "bold")
                        {
                            manager.FreelineModelLinesWeight[i] = 3;
                        }
                        else
                        {
                            manager.FreelineModelLinesWeight[i] = 2;
                        }

                        correctShapesCount++;
                    }
                    // type="correct_area"　の場合
                    else if (type == "correct_area" && correctAreaCount < MAX_SHAPE_COUNT)
                    {
                        // Each area stores its outline, its type code, its center and its size at
                        // the same position in the four per-pen lists.
                        List<Vector2> correctShapePoint = GetShapePoints(geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);
                        int correctShapeType = GetShapeTypeInteger(geom);
                        shapeTypes.Add(correctShapeType);

                        // correct_areaの中心点、大きさを生成
                        Vector2 correctShapeSize = c.GenerateShapeSize(geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);
                        Vector2 correctShapeCenterPoint = c.GenerateCenterPoint(geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1, "correct");
                        manager.CorrectShapeCenterPoints[i].Add(correctShapeCenterPoint);
                        manager.CorrectShapeSizes[i].Add(correctShapeSize);
                        correctShapePoints.Add(correctShapePoint);
                        correctAreaCount++;
                    }
                    // type="incorrect_area"　の場合
                    else if (type == "incorrect_area")
                    {
                        List<Vector2> incorrectShapePoint = GetShapePoints(geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);
                        int incorrectShapeType = GetShapeTypeInteger(geom);
                        shapeTypes.Add(incorrectShapeType);

                        // incorrect_areaの中心点、大きさを生成
                        Vector2 incorrectShapeSize = c.GenerateShapeSize(geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);
                        Vector2 incorrectShapeCenterPoint = c.GenerateCenterPoint(geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1, "incorrect");
                        manager.IncorrectShapeCenterPoints[i].Add(incorrectShapeCenterPoint);
                        manager.IncorrectShapeSizes[i].Add(incorrectShapeSize);
                        incorrectShapePoints.Add(incorrectShapePoint);
                    }
                }

                // 対象ペンの理想解答作成
                manager.FreelineModelAnswersPoints.Add(generatedLine);
                // 対象ペンの模範解答の正解図形位置情報データ作成
                manager.CorrectShapePoints.Add(correctShapePoints);
                // 対象ペンの模範解答の不正解図形位置情報データ作成
                manager.IncorrectShapePoints.Add(incorrectShapePoints);
                // 図形の種類データ作成
                manager.ShapeTypesList.Add(shapeTypes);
                // ここから通過点

                int eachPassingPointsCount = answerColors[i].passing_points.Count;
                // Marks whether passing-point judging applies to this pen, at the same index as
                // EachPassingPoints.
                if (eachPassingPointsCount > 0)
                {
                    manager.IsPassingPointJudge.Add(true);
                }
                else
                {
                    manager.IsPassingPointJudge.Add(false);
                }
                var eachPassingPoints = new List<Vector2>();
                for (int k = 0; k < eachPassingPointsCount; k++)
                {
                    // 端末によって画面分割比が異なるため、画面上での座標に変更
                    float xEditPoint = answerColors[i].passing_points[k].x;
                    float yEditPoint = answerColors[i].passing_points[k].y;
                    Vector2 eachPassingPoint = c.ConvertXYEditToApp(xEditPoint, yEditPoint, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);
                    // Only the converted y is negated before storing; the line and shape points
                    // from other Controller calls are stored without this flip.
                    eachPassingPoint.y *= -1;
                    eachPassingPoints.Add(eachPassingPoint);
                }
                manager.EachPassingPoints.Add(eachPassingPoints);
                // ここまで通過点
            }
        }
    }
    // それぞれのgeomからポイントを取得
    private List<Vector2> GetShapePoints(Geom geom, float defaultImageWidth, float defaultImageHeight, float EditCanvasWidth1, float EditCanvasHeight1)
    {
        // A geom type other than circle, polyline or rect yields this empty list.
        List<Vector2> generatedLine = new List<Vector2>();
        // typeが円の場合
        if (geom.type == "circle")
        {
            generatedLine = c.GenerateEllipse(geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);

        } // typeが多角形の場合
        else if (geom.type == "polyline")
        {
            generatedLine = c.GeneratePolygon(geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);
            // Closes the polygon by repeating its first point, so 3 vertices become 4 points. An
            // empty result from GeneratePolygon makes generatedLine[0] throw
            // ArgumentOutOfRangeException.
            generatedLine.Add(generatedLine[0]);

        }
        // typeが四角の場合
        else if (geom.type == "rect")
        {
            generatedLine = c.GenerateRect(geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);
        }
        return generatedLine;
    }

    private int GetShapeTypeInteger(Geom geom)
    {
        // Only circle maps to 1; polyline, rect and every other type give 0.
        int shapeTypeId = 0;
        // typeが円の場合
        if (geom.type == "circle")
        {
            shapeTypeId = 1;

        } // typeが多角形の場合
        else if (geom.type == "polyline")
        {
            shapeTypeId = 0;
        }
        // typeが四角の場合
        else if (geom.type == "rect")
        {
            shapeTypeId = 0;
        }
        else
        {
            shapeTypeId = 0;
        }
        return shapeTypeId;
    }

    private void OnDestroy()
    {
        // Drops the scene references when this component is destroyed.
        manager = null;
        c = null;
    }
}
