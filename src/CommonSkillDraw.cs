using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the answer areas of tap (E/EC) and freeline (F/FC) questions on the question image, one
/// closed LineRenderer outline per area, from the shape points TapSetting/FreelineSetting built
/// with Controller's Generate* helpers.
/// </summary>
public class CommonSkillDraw : MonoBehaviour
{
    private const string LINE_PREFAB_PATH = "Prefabs/Study/LineRendererObject";
    /// <summary>
    /// Same thickness as the model answer lines of FreelineModelAnswer.
    /// </summary>
    private const float LINE_WIDTH = 0.07f;

    private Manager manager;
    private Jaltalia.ColorCodeConverter colorCodeConverter;
    private GameObject imageObject;
    private float compPercentage;

    void Awake()
    {
        manager = FindObjectOfType<Manager>();
        colorCodeConverter = new Jaltalia.ColorCodeConverter();
    }

    /// <summary>
    /// Takes the image the outlines are drawn on and its scale from source-image pixels, once the
    /// caller has fitted the image to its display area.
    /// </summary>
    public void SetDisplayInfo(string questionType, GameObject imageObject, float displayAreaWidth, float displayAreaHeight, Vector2 skillImageGameObjectDelta, float compPercentage, bool isFixedWidth)
    {
        this.imageObject = imageObject;
        this.compPercentage = compPercentage;
    }

    /// <summary>
    /// Outlines area modelIndex of pen colour colorIndex, kind "correct" or "incorrect", in that
    /// pen's colour (incorrect areas at half alpha). The points are scaled as
    /// TapModelAnswer.SetColiderPoint scales the collider, so outline and collider coincide.
    /// The areas are part of the model answer, drawn once graded (FreelineModelAnswer hands over
    /// its image only then).
    /// </summary>
    public void DrawShape(int colorIndex, int modelIndex, string kind)
    {
        if (!manager.JudgeStatus)
        {
            return;
        }
        bool correct = kind == "correct";
        List<Vector2> shapePoints = correct
            ? manager.CorrectShapePoints[colorIndex][modelIndex]
            : manager.IncorrectShapePoints[colorIndex][modelIndex];
        // The name carries the judge object's prefix, so TapModelAnswer.TapResetButton keeps the
        // outline with its area; a redraw on the next enable replaces it.
        string lineName = (correct ? "ModelJudgeObject" : "IncorrectJudgeObject") + colorIndex + (modelIndex + 1) + "Line";
        for (int i = 0; i < imageObject.transform.childCount; i++)
        {
            Transform child = imageObject.transform.GetChild(i);
            if (child.name == lineName)
            {
                Destroy(child.gameObject);
            }
        }

        Vector3[] positions = new Vector3[shapePoints.Count];
        for (int i = 0; i < positions.Length; i++)
        {
            positions[i] = shapePoints[i] * compPercentage;
        }

        GameObject liner = Instantiate((GameObject)Resources.Load(LINE_PREFAB_PATH));
        liner.name = lineName;
        // FreelineModelAnswer clears children with these tags before it draws the model answer.
        liner.tag = "JudgeLineObject" + (colorIndex + 1);
        liner.transform.SetParent(imageObject.transform, false);
        LineRenderer line = liner.GetComponent<LineRenderer>();
        line.startWidth = LINE_WIDTH;
        line.endWidth = LINE_WIDTH;
        line.positionCount = positions.Length;
        line.SetPositions(positions);
        line.loop = true;
        line.useWorldSpace = false;

        string colorCode = colorIndex < manager.PenColor.Count ? manager.PenColor[colorIndex] : "";
        line.material.color = correct ? colorCodeConverter.GetColor(colorCode) : colorCodeConverter.GetMeshColor(colorCode);
    }

    private void OnDestroy()
    {
        manager = null;
        colorCodeConverter = null;
        imageObject = null;
    }
}
