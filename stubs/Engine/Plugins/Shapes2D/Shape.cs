// Stands in for the Shapes2D plug-in's Shape component: its settings (colours, corner roundness) kept as state, nothing drawn.
using System;
using UnityEngine;

namespace Shapes2D
{
    [Serializable]
    public class ShapeSettings
    {
        public Color fillColor = new Color(1f, 1f, 1f, 1f), fillColor2 = new Color(1f, 1f, 1f, 1f), outlineColor = new Color(0f, 0f, 0f, 1f);
        public float roundnessTopLeft, roundnessBottomLeft, roundnessBottomRight;
    }

    public class Shape : MonoBehaviour
    {
        public ShapeSettings settings = new ShapeSettings();
    }
}
