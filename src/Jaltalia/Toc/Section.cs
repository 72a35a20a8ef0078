/*
 * Draws one section of the table of contents from a SectionItem. Term buttons sit two per row in
 * termsPanel, so an odd count needs a filler button. The filler is created once in Awake and
 * reused on each UpdateView, and it shows the lock panel when every term is locked. UpdateView
 * takes its height from SectionItem.TotalSize and hides the header for unnamed sections;
 * SetLastTermsShape rounds the bottom corners of the last row.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Jaltalia.Toc
{
    public class Section : MonoBehaviour, IItemView
    {
        [SerializeField]
        private RectTransform rectTransform;
        [SerializeField]
        private GameObject header;
        [SerializeField]
        private TMP_Text name;
        [SerializeField]
        private SheetButton sheetButton;

        [SerializeField]
        private GameObject termsPanel;
        [SerializeField]
        private GameObject emptyTermPrefab;

        public GameObject TermsPanel => termsPanel;

        private EmptyTermButton emptyTerm;
        private int termsCount;

        void Awake()
        {
            emptyTerm =  Instantiate(emptyTermPrefab, termsPanel.transform).GetComponent<EmptyTermButton>();
        }

        public void UpdateView(IItemData itemData, int? index = null)
        {
            // itemData has to be a SectionItem; the cast result is used without a check.
            var sectionData = itemData as SectionItem;

            termsCount = sectionData.Terms.Count;

            // The filler goes right after the term buttons: with 3 terms it becomes child 3.
            emptyTerm.transform.SetSiblingIndex(termsCount);
            // Shown only for an odd count: 3 terms show it, 4 hide it.
            emptyTerm.gameObject.SetActive(sectionData.Terms.Count % 2 != 0);
            emptyTerm.ResetRoundShape();

            name.text = sectionData.Name;

            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, sectionData.TotalSize.y);
            if (index != null)
            {
                transform.SetSiblingIndex((int)index + 1);
            }
            header.SetActive(!string.IsNullOrEmpty(sectionData.Name));

            sheetButton.SheetId = sectionData.SheetId;
            // Hidden in Drametia mode even when a sheet id exists.
            sheetButton.gameObject.SetActive(Setting.IsDrametia()==false && !string.IsNullOrEmpty(sectionData.SheetId));

            SetEmptyTermLockPanel(sectionData.Terms);
        }

        public void SetLastTermsShape()
        {
            // With 3 terms and the filler shown, lastIndex is 3, so children 2 and 3 get rounded;
            // with 4 terms it is also 3, the last two terms.
            var lastIndex = emptyTerm.gameObject.activeSelf ? termsCount : termsCount - 1;
            var last = termsPanel.transform.GetChild(lastIndex - 1).GetComponent<ITermButton>();
            var lastRight = termsPanel.transform.GetChild(lastIndex).GetComponent<ITermButton>();
            last.SetBottomLeftRoundShape();
            lastRight.SetBottomRightRoundShape();
        }

        void SetEmptyTermLockPanel(List<TermItem> terms)
        {
            if (!emptyTerm.gameObject.activeSelf) return;

            var isEmptyTermLocked = terms.All(term => term.IsLocked);
            emptyTerm.SetLockPanel(isEmptyTermLocked);
        }

        void OnDestroy()
        {
            rectTransform = default;
            header = default;
            name = default;
            sheetButton = default;
            termsPanel = default;
            emptyTermPrefab = default;
            emptyTerm = default;
        }
    }
}
