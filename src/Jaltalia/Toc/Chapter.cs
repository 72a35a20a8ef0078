/*
 * Drives one chapter row in the table of contents. UpdateView takes a ChapterItem, shows its name,
 * sets the row height to the item's total height and can move the row among its siblings. It then
 * stores the workbook, block and chapter models, and the progress bar, review button and sheet
 * button are set up from those stored models. The calculator is looked up in Awake, so UpdateView
 * depends on Awake having run first.
 */
using System;
using UnityEngine;
using TMPro;

namespace Jaltalia.Toc
{
    public class Chapter : MonoBehaviour, IItemView
    {
        [SerializeField]
        TMP_Text name = null;
        [SerializeField]
        ReviewButton reviewButton = null;
        [SerializeField]
        SheetButton sheetButton = null;
        [SerializeField]
        BaseProgressBar originalProgressBar = null;
        [SerializeField]
        BaseProgressBar drametiaProgressBar = null;
        [SerializeField]
        TMP_Text answeredPercentage = null;
        [SerializeField]
        RectTransform rectTransform = null;
        WorkbooksManager manager = null;
        /// <summary>
        /// Found once in Awake with FindObjectOfType; it stays null if the scene has no
        /// QuestionResultCalc, and SetProgressBar would then throw.
        /// </summary>
        QuestionResultCalc calc = null;

        public Model.Workbook WorkbookData { get; set; }
        public Model.Block BlockData { get; set; }
        public Model.Chapter ChapterData { get; set; }

        private void Awake()
        {
            manager = FindObjectOfType<WorkbooksManager>();
            calc = FindObjectOfType<QuestionResultCalc>();
        }

        public void UpdateView(IItemData itemData, int? index = null)
        {
            // The `as` cast gives null for any other IItemData, and the next line would then throw
            // a NullReferenceException.
            ChapterItem info = itemData as ChapterItem;

            // 情報を表示
            name.text = info.Name;
            // Keeps the current width and takes only the height, which already includes the space
            // for all sections of the chapter.
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, info.TotalSize.y);
            if (index != null)
            {
                // The index is offset by one, so index 0 puts this row at sibling position 1.
                transform.SetSiblingIndex(index.Value + 1);
            }
            // These must be assigned before the three setup calls below, because those calls read
            // the properties and not the item.
            WorkbookData = info.Workbook;
            BlockData = info.Block;
            ChapterData = info.Chapter;

            SetProgressBar();
            // 復習ボタンの表示設定
            SetReviewButton();
            SetSheetButton();
            // Expects a Section component on the child whose position equals the section count, so
            // with 3 sections it uses child 3; if that child has no Section, GetComponent returns
            // null and this throws.
            transform.GetChild(info.Sections.Count).GetComponent<Section>().SetLastTermsShape();
        }

        // 進捗バーの設定
        private void SetProgressBar()
        {
            // 進捗計算
            QuestionResultCalc.Result result = calc.LoadBestScoresPerBlockAndChapter(WorkbookData, BlockData, ChapterData);
            // The rate is the best score over the number of answer fields. The same formatted
            // string is shown as text and parsed back at the end of this method, so the text and
            // the bar always show the same value.
            string percentageString = ProgressBarUtil.CreatePercentageString(ProgressBarUtil.CreatePercentageFloatValue((float)result.max, (float)result.sumAnswerFieldsCnt));
            answeredPercentage.text = SentenceController.sentence.AnswerRateText + percentageString + "%";
            // 原文/訳文で進捗を設定
            BaseProgressBar progressBar = null;
            // Only the bar for the current mode is activated here; the other bar is left in
            // whatever state it already had.
            if(Setting.IsDrametia())
            {
                progressBar = drametiaProgressBar;
            }
            else
            {
                progressBar = originalProgressBar;
            }
            progressBar.gameObject.SetActive(true);
            progressBar.Value = float.Parse(percentageString);
        }

        // シートボタン設定
        private void SetSheetButton()
        {
            // The sheet button shows only for non-drametia texts with a sheet_id. Otherwise it is
            // hidden.
            if (Setting.IsDrametia() || string.IsNullOrEmpty(ChapterData.sheet_id))
            {
                sheetButton.gameObject.SetActive(false);
            }
            else
            {
                sheetButton.SheetId = ChapterData.sheet_id;
                sheetButton.gameObject.SetActive(true);
            }
        }

        // 復習ボタンの表示設定
        private void SetReviewButton()
        {
            // ボタン本文
            reviewButton.reviewButtonText.text = SentenceController.sentence.ReviewText;
            // 選択された書籍/ブロック/章をセット
            reviewButton.SelectedWorkbook = WorkbookData;
            reviewButton.SelectedBlock = BlockData;
            reviewButton.SelectedChapter = ChapterData;
            // Runs after the three selections are set, since the review button's setup reads them.
            reviewButton.ChapterReviewSetting();
        }

        private void OnDestroy()
        {
        }
    }
}
