// Stands in for Unity's RectTransformUtility (UnityEngine, UI module): world point -> screen point.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            // Invert the camera's screen->world map at the point's depth (affine for the 2D cameras used here).
            float d = worldPoint.z - cam.transform.position.z;
            Vector3 o = cam.ScreenToWorldPoint(new Vector3(0, 0, d));
            Vector3 ex = cam.ScreenToWorldPoint(new Vector3(1, 0, d)) - o, ey = cam.ScreenToWorldPoint(new Vector3(0, 1, d)) - o;
            float det = ex.x * ey.y - ey.x * ex.y, px = worldPoint.x - o.x, py = worldPoint.y - o.y;
            if (System.Math.Abs(det) < 1e-12f) return new Vector2(worldPoint.x, worldPoint.y);
            return new Vector2((px * ey.y - ey.x * py) / det, (ex.x * py - px * ex.y) / det);
        }
    }
}
