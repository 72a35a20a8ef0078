// Stands in for UnityEngine.Renderer, SpriteRenderer, LineRenderer and Camera (no drawing; world space = screen space).
using System;
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material mat;
        public bool enabled { get; set; } = true;
        public Material material { get => mat ??= Material.Blank("Default-Material"); set => mat = value; }
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        // Unity copies min(count, array length) positions.
        public void SetPositions(Vector3[] positions) { points = (Vector3[])points.Clone(); Array.Copy(positions, points, Math.Min(positions.Length, points.Length)); }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, points.Length); Array.Copy(points, positions, n); return n; }
    }

    public class Camera : Behaviour
    {
        // The enabled camera on an object tagged MainCamera; else the MainCamera-tagged object's Camera.
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
                // Unity returns null when no enabled camera is tagged MainCamera, but this
                // fallback can return a disabled Camera or one on an object that CompareTag
                // rejected.
                var go = GameObject.FindGameObjectWithTag("MainCamera");
                return go != null ? go.GetComponent<Camera>() : null;
            }
        }
        public float nearClipPlane { get; set; } = 0.3f;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, position.y, 0), new Vector3(0, 0, 1));
    }
}
