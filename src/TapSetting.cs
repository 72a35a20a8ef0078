using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds tap-on-image answer data for type "E" questions: shapes, centers, sizes and limits per
/// pen color.
/// </summary>
public class TapSetting : MonoBehaviour
{
    Manager manager;
    Controller c;

    //Not a good idea to modify these values as they are used through out the
    //whole program.
    const float EditCanvasWidth1 = 665.0f;
    /// <summary>
    /// These are the reference canvas size passed to every shape, center and size conversion below;
    /// changing them moves every stored point.
    /// </summary>
    const float EditCanvasHeight1 = 330.0f;

    void Awake ()
    {
        manager = GameObject.FindObjectOfType<Manager>();
        c = GameObject.FindObjectOfType<Controller>();
    }

    public void InitTapValue(AnswerFields a, int aIdx)
    {
        string grading_algorithm = a.type;

        // Resets all tap storage for the first answer field only; SetTapData then appends into
        // these lists.
        if (aIdx == 0 && grading_algorithm == "E") //aIdx>0 is for custom text afields that are empty strings
        {
            manager.PenColor = new List<string>();
            // Arrays are sized from TapAnswerFieldCount, which must already be set and must match
            // the count used in SetTapData.
            manager.TapModelAnswerCount = new int[manager.TapAnswerFieldCount];
            manager.TapMaxLimit = new int[manager.TapAnswerFieldCount];
            manager.TapUserAnswerRadius = new float[manager.TapAnswerFieldCount];
            manager.TapCorrectCount = new int[manager.TapAnswerFieldCount];
            manager.TapAnswerResult = new List<List<List<bool>>>();
            manager.CorrectShapePoints = new List<List<List<Vector2>>>();
            manager.ShapeTypesList = new List<List<int>>();
            manager.CorrectShapeCenterPoints = new List<List<Vector2>>();
            manager.CorrectShapeSizes = new List<List<Vector2>>();
            manager.IncorrectShapeCenterPoints = new List<List<Vector2>>();
            manager.IncorrectShapeSizes = new List<List<Vector2>>();
            manager.IncorrectShapePoints = new List<List<List<Vector2>>>();
        }
    }

    public void SetTapData(AnswerFields a, int aIdx)
    {
        string grading_algorithm = a.type;

        if (aIdx == 0 && grading_algorithm == "E") //aIdx>0 is for custom text afields which have colors = null.
        {
            // CurrentQuestionIndex is 1-based here, so question 1 reads DefaultImageIds[0].
            int i = manager.CurrentQuestionIndex - 1;
            if (!string.IsNullOrEmpty(a.image))
            {
                manager.SumQuestionImageCount += 1;
            }
            string id = manager.DefaultImageIds [i];
            // The returned array holds height first and width second.
            float[] hw = c.ImageHightAndWidth (id);

            float defaultImageHeight = hw [0];
            float defaultImageWidth = hw [1];

            for (int j = 0; j < manager.TapAnswerFieldCount; j++)
            {
                // Assumes a.colors has at least TapAnswerFieldCount entries; fewer throws an index
                // error.
                Colors colors = a.colors[j];

                //Store the color code in the list for this kind of tap question.
                manager.PenColor.Add (c.GetPenColorCode (colors.color));

                manager.TapModelAnswerCount [j] = colors.answers.Count;
                manager.TapMaxLimit[j] = colors.tapable_count;
                manager.TapUserAnswerRadius[j] = colors.tap_size;

                //The number of correct answers to be tapped by a user.
                manager.TapCorrectCount[j] = colors.required_taps_count;
            
                //Arrays to store the data temporarily for generating shapes.
                List <List<Vector2>> _correctPoints = new List <List <Vector2>> ();
                List <List<Vector2>> _incorrectPoints = new List <List <Vector2>> ();
                List <int> _shapeTypes = new List <int> ();
                List <List <bool>> _result = new List <List <bool>> ();

                //Save the various details of the correct and incorrect shapes.
                manager.CorrectShapeCenterPoints.Add (new List <Vector2> ());
                manager.CorrectShapeSizes.Add (new List <Vector2> ());
                manager.IncorrectShapeCenterPoints.Add (new List <Vector2> ());
                manager.IncorrectShapeSizes.Add (new List <Vector2> ());

                for (int k = 0; k < manager.TapModelAnswerCount[j]; k++)
                {
                    List <bool> _answerResults = new List<bool> ();
                    _result.Add (_answerResults);

                    Answers answerField = colors.answers[k];
                    Geom geom = answerField.geom;

                    //Store the shape points of the correct and incorrect shapes.
                    //shapePoints list contain all the points of the shapes.
                    List <Vector2> shapePoints = GetShapePoints (geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);

                    //Save the type of shapes at index j.
                    _shapeTypes.Add (GetShapeTypeInteger(geom));

                    //Save the centre point of the shapes at index j.
                    Vector2 currentCenter;
                    // Size is computed for both kinds of shape; only the center call differs, by
                    // its "correct" or "incorrect" tag.
                    Vector2 currentShapeSizes = c.GenerateShapeSize (geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);

                    if (answerField.correct)
                    {
                        //Save the shape center and size of the correct shapes in manager
                        currentCenter = c.GenerateCenterPoint (geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1, "correct");
                        manager.CorrectShapeCenterPoints[j].Add (currentCenter);
                        manager.CorrectShapeSizes[j].Add (currentShapeSizes);
                        _correctPoints.Add (shapePoints);
                    }

                    else
                    {
                        //Save the shape center and size of the incorrect shapes in manager
                        currentCenter = c.GenerateCenterPoint (geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1, "incorrect");
                        manager.IncorrectShapeCenterPoints[j].Add (currentCenter);
                        manager.IncorrectShapeSizes[j].Add (currentShapeSizes);
                        _incorrectPoints.Add (shapePoints);
                    }
                }

                // _result holds one empty bool list per model answer; after the reset, Insert at j
                // acts as an append because j runs from 0 upward.
                manager.TapAnswerResult.Insert (j, _result);
                manager.CorrectShapePoints.Add (_correctPoints);
                manager.IncorrectShapePoints.Add (_incorrectPoints);
                manager.ShapeTypesList.Add (_shapeTypes);
            }

            // One empty tap list per color, ready for the user's taps.
            manager.TapUserAnswers = new List <List <Vector2>> ();
            for(int o = 0; o < manager.TapAnswerFieldCount; o++)
            {
                List <Vector2> userAnswerPointsList = new List<Vector2> ();
                manager.TapUserAnswers.Add (userAnswerPointsList);
            }
        }
    }

    /// <summary>
    /// An unknown geom type returns an empty list rather than throwing.
    /// </summary>
    List <Vector2> GetShapePoints(Geom geom, float defaultImageWidth, float defaultImageHeight, float EditCanvasWidth1, float EditCanvasHeight1)
    {
        List <Vector2> shapePoints = new List<Vector2> ();

        if (geom.type == "circle")
        {
            shapePoints = c.GenerateEllipse (geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);
        }

        //For lines generated on the website, the points of the polyline geometry are saved in clockwise manner.
        //Therefore, the last point and the starting point are generally the same.
        //As a result, when a user delete the line by erasing it, only the first points are deleted.
        //To avoid this, attach the starting point to the last point of the generated shape points.
        else if (geom.type == "polyline")
        {
            shapePoints = c.GeneratePolygon (geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);
            // Throws if GeneratePolygon returns no points, because index 0 is read.
            shapePoints.Add (shapePoints [0]);
        }

        else if (geom.type == "rect")
        {
            shapePoints = c.GenerateRect (geom, defaultImageWidth, defaultImageHeight, EditCanvasWidth1, EditCanvasHeight1);
        }

        return shapePoints;
    }

    int GetShapeTypeInteger(Geom geom)
    {
        // Only circles map to 1; lines, rectangles and unknown types all map to 0.
        int shapeTypes = 0; //means unknown shapes

        if (geom.type == "circle")
        {
            shapeTypes = 1; //means ellipse
        }
        else if (geom.type == "polyline")
        {
            shapeTypes = 0; //means lines
        }
        else if (geom.type == "rect")
        {
            shapeTypes = 0;
        }
        else
        {
            shapeTypes = 0;
        }

        return shapeTypes;
    }

    void OnDestroy()
    {
        manager = null;
        c = null;
    }
}
