using UnityEngine;
using Shapes2D;

namespace Jaltalia.Toc
{
    /// <summary>
    /// Styles an empty term button that has a main shape and a lock overlay. Each rounding call
    /// sets the same bottom corner on both shapes to 30, so they stay matched, and ResetRoundShape
    /// sets both bottom corners back to 0. The lock overlay is shown or hidden by switching its
    /// GameObject on or off.
    /// </summary>
    public class EmptyTermButton : MonoBehaviour, ITermButton
    {
        [SerializeField]
        Shape shape = null;
        [SerializeField]
        Shape lockShape = null;
        public void SetBottomLeftRoundShape()
        {
            shape.settings.roundnessBottomLeft = 30;
            lockShape.settings.roundnessBottomLeft = 30;
        }

        public void SetBottomRightRoundShape()
        {
            shape.settings.roundnessBottomRight = 30;
            lockShape.settings.roundnessBottomRight = 30;
        }

        public void ResetRoundShape()
        {
            shape.settings.roundnessBottomLeft = 0;
            shape.settings.roundnessBottomRight = 0;
            lockShape.settings.roundnessBottomLeft = 0;
            lockShape.settings.roundnessBottomRight = 0;
        }

        public void SetLockPanel(bool isLocked)
        {
            lockShape.gameObject.SetActive(isLocked);
        }

        private void OnDestroy()
        {
            shape = null;
            lockShape = null;
        }
    }
}
