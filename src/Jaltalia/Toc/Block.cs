using UnityEngine;
using TMPro;

namespace Jaltalia.Toc
{
    /// <summary>
    /// View for one block: its name header (child 0) above the chapter views, which
    /// ScrollViewController parents here and Chapter.UpdateView orders from sibling 1.
    /// </summary>
    public class Block : MonoBehaviour, IItemView
    {
        [SerializeField]
        TMP_Text name = null;
        [SerializeField]
        RectTransform rectTransform = null;

        public void UpdateView(IItemData itemData, int? index = null)
        {
            BlockItem info = itemData as BlockItem;

            name.text = info.Name;
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, info.TotalSize.y);
            // Blocks are placed by ScrollViewController through localPosition, so no index is
            // ever passed and the sibling order is left as it is.
        }

        private void OnDestroy()
        {
            name = null;
            rectTransform = null;
        }
    }
}
