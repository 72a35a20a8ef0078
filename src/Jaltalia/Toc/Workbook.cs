/*
 * Shows one workbook's table of contents and its jump-list dialog. Assigning WorkbookData first
 * sorts the model and fills the dialog's two columns with block, chapter and section buttons, then
 * builds the BlockItem tree that ScrollViewController draws. That order matters because the
 * sorting happens in the dialog pass. Start needs the data already assigned, since it reads the
 * name and measures the filled dialog to decide on the down arrows. Opening the dialog turns the
 * scroll wheel off and closing it turns the wheel back on. Each dialog button jumps the scroll
 * view to its item and closes the dialog.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia.Toc
{
    using Model = Jaltalia.Model;

    /// <summary>
    /// Workbook
    /// </summary>
    public class Workbook : MonoBehaviour
    {
        [SerializeField]
        TMP_Text name;
        [SerializeField]
        Button nameButton;
        /// <summary>
        /// Receives the built item tree and does the actual scrolling for ShowAll, ShowSelectedItem
        /// and the name button.
        /// </summary>
        [SerializeField]
        ScrollViewController scrollViewController;
        /// <summary>
        /// Disabled while the list dialog is shown and enabled while it is hidden, through
        /// SetListDialogActive.
        /// </summary>
        [SerializeField]
        ScrollWheel scrollWheel;
        [SerializeField]
        private Button listButton;
        [SerializeField]
        private TMP_Text listButtonText;
        [SerializeField]
        private Image listButtonImage;
        [SerializeField]
        private RectTransform listButtonImageRect;
        [SerializeField]
        GameObject listDialog;
        [SerializeField]
        private Button listDialogCloseButton;
        /// <summary>
        /// Block entries land here or in the right column depending on leftColumnBlockIds; each
        /// block's chapters and sections follow it in the same column.
        /// </summary>
        [SerializeField]
        private Transform leftListDialogContent;
        [SerializeField]
        private Transform rightListDialogContent;
        [SerializeField]
        private ScrollRect leftListDialogScrollRect;
        [SerializeField]
        private ScrollRect rightListDialogScrollRect;
        [SerializeField]
        private Button leftListDialogDownArrow;
        [SerializeField]
        private Button rightListDialogDownArrow;
        [SerializeField]
        private GameObject listBlockButtonPrefab;
        [SerializeField]
        private GameObject listChapterButtonPrefab;
        [SerializeField]
        private GameObject listSectionButtonPrefab;
        /// <summary>
        /// Margin prefabs are instantiated just before an entry as spacers: before every chapter
        /// and listed section, and before each block except the first in its column.
        /// </summary>
        [SerializeField]
        private GameObject listBlockMarginPrefab;
        [SerializeField]
        private GameObject listChapterMarginPrefab;
        [SerializeField]
        private GameObject listSectionMarginPrefab;

        private const string RESEARCH_ICON_PATH = "Images/List/icon_research";
        /// <summary>
        /// Amount taken off verticalNormalizedPosition per arrow press; 0.1 is a tenth of the
        /// scrollable range.
        /// </summary>
        private const float PUSH_DOWN_ARROW_SCROLL_VALUE = 0.1f;
        private const float SCROLL_LIMIT = 0.01f; //初期状態ではわずかに下に下がっているため、そこを考慮するための値

        /// <summary>
        /// Filled by DialogLeftColumnCheck; blocks whose id is listed go to the left column of the
        /// dialog.
        /// </summary>
        private List<string> leftColumnBlockIds = new List<string>();

        /// <summary>
        /// workbookのデータ
        /// </summary>
        private Model.Workbook workbookData;
        /// <summary>
        /// workbookのデータ
        /// </summary>
        public Model.Workbook WorkbookData
        {
            get { return workbookData; }
            // Runs the dialog pass before the panel pass: SetListDialog sorts blocks, chapters,
            // sections and terms in place, so SetListPanel builds its items in sorted order.
            set
            {
                workbookData = value;
                SetListDialog();
                SetListPanel();
            }
        }

        /// <summary>
        /// Column of the block being laid out; SetListDialog sets it per block, and SetChapters and
        /// SetSections read it to place that block's children.
        /// </summary>
        private bool isLeftColumn = false;

        void Start()
        {
            // WorkbookData must be assigned before Start, since its name is read here.
            name.text = WorkbookData.workbook_name;
            CustomListText();
            listButtonText.text = SentenceController.sentence.OutlineText;
            // Comes after the WorkbookData setter has filled the dialog, since it measures the
            // dialog content.
            AddListeners();
        }

        private void OnEnable()
        {
            // Each enable reapplies the dialog state kept in WorkbooksManager.ListDialogBgflg and
            // resets the scroll view.
            SetListDialogActive(WorkbooksManager.ListDialogBgflg);
            scrollViewController.ResetScroll();
        }

        /// <summary>
        /// termのボタンオブジェクトを取得して返す
        /// </summary>
        /// <param name="blockId">Block ID</param>
        /// <param name="chapterId">Chapter ID</param>
        /// <param name="sectionId">Section ID</param>
        /// <param name="termId">Term ID</param>
        /// <returns></returns>
        public TermButton GetTermButton(string blockId, string chapterId, string sectionId, string termId) =>
            scrollViewController.BlockItems.Find(block => block.Id == blockId).Chapters.Find(chapter => chapter.Id == chapterId).Sections.Find(section => section.Id == sectionId).Terms.Find(term => term.Id == termId).TermObject;
        /// <summary>
        /// 全部を表示する
        /// </summary>
        /// <param name="showDialog">リストダイアログを表示するかフラグ</param>
        public void ShowAll(bool showDialog = false)
        {
            SetListDialogActive(showDialog);
            scrollViewController.ShowAll();
        }
        /// <summary>
        /// 指定のアイテムに合わせて表示位置を調整する
        /// </summary>
        /// <param name="blockId">Block ID</param>
        /// <param name="chapterId">Chapter ID</param>
        /// <param name="sectionId">Section ID</param>
        /// <param name="showDialog">リストダイアログを表示するかフラグ</param>
        public void ShowSelectedItem(string blockId, string chapterId, string sectionId, bool showDialog = false)
        {
            SetListDialogActive(showDialog);
            scrollViewController.ShowSelectedItem(blockId, chapterId, sectionId);
        }
        /// <summary>
        /// ダイアログのアクティブを切り替える
        /// </summary>
        /// <param name="isActive"></param>
        public void SetListDialogActive(bool isActive)
        {
            // The wheel is enabled exactly when the dialog is hidden.
            if (isActive)
            {
                listDialog.SetActive(true);
                scrollWheel.active = false;
            }
            else
            {
                listDialog.SetActive(false);
                scrollWheel.active = true;
            }
        }
        /// <summary>
        /// サークル情報取得再試行ダイアログを表示する時にスクロールを非アクティブにする
        /// </summary>
        /// <param name="isActive">非アクティブにするならFalse</param>
        public void SetScrollActive(bool isActive)
        {
            // Changes only the wheel; the dialog stays as it is.
            scrollWheel.active = isActive;
        }

        /// <summary>
        /// リストダイアログのリスナーを追加する
        /// </summary>
        private void AddListeners()
        {
            // Layout is rebuilt now so the content height includes the entries created in
            // SetListDialog; without it the rect could be out of date and the arrow decision
            // wrong.
            LayoutRebuilder.ForceRebuildLayoutImmediate(leftListDialogScrollRect.content);
            // When the content fits in the viewport, the arrow is hidden and gets no listeners.
            // Otherwise each click scrolls down and every scroll change rechecks the arrow.
            if (leftListDialogScrollRect.content.rect.height <= leftListDialogScrollRect.viewport.rect.height)
            {
                leftListDialogDownArrow.gameObject.SetActive(false);
            }
            else
            {
                leftListDialogDownArrow.onClick.AddListener(() =>
                {
                    MoveScroll(leftListDialogScrollRect, leftListDialogDownArrow.gameObject);
                });
                leftListDialogScrollRect.onValueChanged.AddListener((Vector2 value) =>
                {
                    MonitorScrollRect(leftListDialogScrollRect, leftListDialogDownArrow.gameObject);
                });
            }
            // Same check for the right column.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rightListDialogScrollRect.content);
            if (rightListDialogScrollRect.content.rect.height <= rightListDialogScrollRect.viewport.rect.height)
            {
                rightListDialogDownArrow.gameObject.SetActive(false);
            }
            else
            {
                rightListDialogDownArrow.onClick.AddListener(() =>
                {
                    MoveScroll(rightListDialogScrollRect, rightListDialogDownArrow.gameObject);
                });
                rightListDialogScrollRect.onValueChanged.AddListener((Vector2 value) =>
                {
                    MonitorScrollRect(rightListDialogScrollRect, rightListDialogDownArrow.gameObject);
                });
            }
            // The list button opens the dialog, its close button hides it, and the workbook name
            // button scrolls the view back to show everything.
            listButton.onClick.AddListener(() =>
            {
                SetListDialogActive(true);
            });
            listDialogCloseButton.onClick.AddListener(() =>
            {
                SetListDialogActive(false);
            });
            nameButton.onClick.AddListener(() =>
            {
                scrollViewController.ShowAll();
            });
        }

        /// <summary>
        /// ワークブック情報からセクション一覧と問題一覧を設定する
        /// </summary>
        private void SetListPanel()
        {
            // Mirrors the model tree one level at a time in model order, which the earlier dialog
            // pass has already sorted.
            List<BlockItem> blocks = new List<BlockItem>(WorkbookData.blocks.Count);
            foreach (var block in WorkbookData.blocks)
            {
                List<ChapterItem> chapters = new List<ChapterItem>(block.chapters.Count);
                foreach (var chapter in block.chapters)
                {
                    List<SectionItem> sections = new List<SectionItem>(chapter.sections.Count);
                    foreach (var section in chapter.sections)
                    {
                        List<TermItem> terms = new List<TermItem>(section.terms.Count);
                        foreach (var term in section.terms)
                        {
                            // A term is locked when WorkbookPublish.check returns false for its
                            // question bundle id.
                            terms.Add(new TermItem(term.term_name, WorkbookData, block, chapter, section, term, !WorkbookPublish.check(term.question_bundle_id)));
                        }
                        sections.Add(new SectionItem(section.section_id, section.section_name, section.sheet_id, terms));
                    }
                    chapters.Add(new ChapterItem(chapter.chapter_name, WorkbookData, block, chapter, sections));
                }
                blocks.Add(new BlockItem(block.block_id, block.block_name, chapters));
            }
            // Hands the whole tree to the scroll view controller in one assignment.
            scrollViewController.BlockItems = blocks;
        }

        /// <summary>
        /// ダウンアローとスクロールの位置関係を監視する
        /// </summary>
        /// <param name="scrollRect">対象のスクロールRect</param>
        /// <param name="downArrow">対象のダウンアローボタン</param>
        private void MonitorScrollRect(ScrollRect scrollRect, GameObject downArrow)
        {
            // An inactive scroll rect never shows its arrow.
            if (scrollRect.gameObject.activeSelf)
            {
                // verticalNormalizedPosition runs from 1 at the top to 0 at the bottom, so the
                // arrow stays while at least 0.01 remains: at 0.3 it shows, at 0.005 it hides.
                if(SCROLL_LIMIT <= scrollRect.verticalNormalizedPosition)
                {
                    if (!downArrow.activeSelf)
                    {
                        downArrow.SetActive(true);
                    }
                }
                else
                {
                    if (downArrow.activeSelf)
                    {
                        downArrow.SetActive(false);
                    }
                }
            }
            else
            {
                downArrow.SetActive(false);
            }
        }

        private void MoveScroll(ScrollRect scrollRect, GameObject downArrow)
        {
            // A press lowers the position by 0.1 whenever it is not below zero, e.g. 0.45 becomes
            // 0.35.
            if(0f <= scrollRect.verticalNormalizedPosition)
            {
                scrollRect.verticalNormalizedPosition -= PUSH_DOWN_ARROW_SCROLL_VALUE;
            }
        }

        /// <summary>
        /// Splits the blocks into two columns with about the same number of entries. The first pass
        /// counts one entry per block, per chapter and per named section. The second pass walks the
        /// blocks again and sends a block left if the entries before it do not exceed half the
        /// total. Example: blocks with 3, 4 and 2 entries total 9, and half is 4. The first block
        /// starts at 0 and the second at 3, so both go left; the third starts at 7 and goes right.
        /// </summary>
        private void DialogLeftColumnCheck()
        {
            int dialogKindsCount = 0;
            int sectionExistsKind = 0;
            foreach (var block in WorkbookData.blocks)
            {
                foreach (var chapter in block.chapters)
                {
                    foreach (var section in chapter.sections)
                    {
                        // A null or empty section name adds nothing.
                        if (section.section_name != "" && section.section_name != null)
                        {
                            dialogKindsCount++;
                        }
                    }
                    dialogKindsCount++;
                }
                dialogKindsCount++;
            }
            // Integer division: 9 entries give 4.
            sectionExistsKind = dialogKindsCount / 2;
            int checkSectionExistsValue = 0;
            foreach(var block in WorkbookData.blocks)
            {
                string blockId = block.block_id;
                // Tested with the count before this block's own entries, so a whole block sits in
                // one column and the first block always goes left.
                if(checkSectionExistsValue <= sectionExistsKind)
                {
                    leftColumnBlockIds.Add(blockId);
                }
                foreach (var chapter in block.chapters)
                {
                    foreach (var section in chapter.sections)
                    {
                        if (section.section_name != "" && section.section_name != null)
                        {
                            checkSectionExistsValue++;
                        }
                    }
                    checkSectionExistsValue++;
                }
                checkSectionExistsValue++;
            }
        }

        /// <summary>
        /// リストダイアログの内容を作成する
        /// </summary>
        private void SetListDialog()
        {
            // The column split is computed on the block order after the sort on the previous
            // line.
            WorkbookData.blocks.Sort();
            // Must run before the loop below, which reads the leftColumnBlockIds it fills.
            DialogLeftColumnCheck();
            //Block用のデータ作成
            bool isExistsLeftMargin = true;
            foreach (var block in WorkbookData.blocks)
            {
                // isLeftColumn is a field, so the column chosen here also places this block's
                // chapters and sections.
                if (leftColumnBlockIds.Contains(block.block_id))
                {
                    isLeftColumn = true;
                }
                else
                {
                    // On the step from left to right the margin flag is set again, so the first
                    // right-hand block gets no margin above it.
                    if(isLeftColumn == true)
                    {
                        isExistsLeftMargin = true;
                    }
                    isLeftColumn = false;
                }
                GameObject listBlockButton = null;
                if (isLeftColumn)
                {
                    if (isExistsLeftMargin == false)
                    {
                        Instantiate(listBlockMarginPrefab, leftListDialogContent);
                    }
                    listBlockButton = Instantiate(listBlockButtonPrefab, leftListDialogContent);
                }
                else
                {
                    if (isExistsLeftMargin == false)
                    {
                        Instantiate(listBlockMarginPrefab, rightListDialogContent);
                    }
                    listBlockButton = Instantiate(listBlockButtonPrefab, rightListDialogContent);
                }
                // The prefab needs a child named Name with a TMP_Text; line breaks become spaces
                // so each entry is a single line.
                listBlockButton.transform.Find("Name").GetComponent<TMP_Text>().text = block.block_name.Replace("\n", " ");
                // Every later block in the same column gets a margin first.
                isExistsLeftMargin = false;
                //クリックした時のリスナー追加
                AddListenerListButton(listBlockButton, block.block_id);
                //Chapter用のデータ作成
                SetChapters(block);
            }
        }

        /// <summary>
        /// ブロックボタンにアタッチするチャプターボタンを作成し、リストダイアログに配置する
        /// </summary>
        /// <param name="block">チャプターのデータを持ったブロックデータ</param>
        public void SetChapters(Model.Block block)
        {
            // Sorts the model list in place; the later SetListPanel pass uses this order too.
            block.chapters.Sort();
            foreach (var chapter in block.chapters)
            {
                GameObject listChapterButton = null;
                if (isLeftColumn)
                {
                    // Unlike blocks, every chapter gets a margin, the first one included.
                    Instantiate(listChapterMarginPrefab, leftListDialogContent);
                    listChapterButton = Instantiate(listChapterButtonPrefab, leftListDialogContent);
                }
                else
                {
                    Instantiate(listChapterMarginPrefab, rightListDialogContent);
                    listChapterButton = Instantiate(listChapterButtonPrefab, rightListDialogContent);
                }
                listChapterButton.transform.Find("Name").GetComponent<TMP_Text>().text = chapter.chapter_name.Replace("\n", " ");
                //クリックした時のリスナー追加
                AddListenerListButton(listChapterButton, block.block_id, chapter.chapter_id);
                //Section用のデータ作成
                SetSections(block, chapter);
            }
        }

        /// <summary>
        /// チャプターボタンにアタッチするセクションボタンを作成し、リストダイアログに配置する
        /// </summary>
        /// <param name="block">セクションのデータを持ったブロックデータ</param>
        /// <param name="chapter">セクションのデータを持ったチャプターデータ</param>
        private void SetSections(Model.Block block, Model.Chapter chapter)
        {
            chapter.sections.Sort();
            foreach (var section in chapter.sections)
            {
                // Terms are sorted for every section, listed or not, so SetListPanel sees sorted
                // terms everywhere.
                section.terms.Sort();
                //セクションの名前があるかつ、いずれかもしくはこのセクションにタームが存在する時のみ処理
                if (section.terms.Count > 0 && section.section_name != "" && section.section_name != null)
                {
                    GameObject listSectionButton = null;
                    if (isLeftColumn)
                    {
                        // Same margin-then-button pattern as chapters, in the current block's
                        // column.
                        Instantiate(listSectionMarginPrefab, leftListDialogContent);
                        listSectionButton = Instantiate(listSectionButtonPrefab, leftListDialogContent);
                    }
                    else
                    {
                        Instantiate(listSectionMarginPrefab, rightListDialogContent);
                        listSectionButton = Instantiate(listSectionButtonPrefab, rightListDialogContent);
                    }
                    listSectionButton.transform.Find("Name").GetComponent<TMP_Text>().text = section.section_name.Replace("\n", " ");
                    //クリックした時のリスナー追加
                    AddListenerListButton(listSectionButton, block.block_id, chapter.chapter_id, section.section_id);
                }
            }
        }

        /// <summary>
        /// リストのボタンをクリックした時のリスナーを追加する
        /// </summary>
        /// <param name="obj">追加したいオブジェクト</param>
        /// <param name="bId">block_id</param>
        /// <param name="cId">chapter_id</param>
        /// <param name="sId">section_id</param>
        private void AddListenerListButton(GameObject obj, string bId, string cId = "", string sId = "")
        {
            // obj needs a Button component. Block entries pass empty chapter and section ids, and
            // chapter entries pass an empty section id. A click jumps the scroll view there, then
            // hides the dialog.
            obj.GetComponent<Button>().onClick.AddListener(() =>
            {
                scrollViewController.ShowSelectedItem(bId, cId, sId);
                SetListDialogActive(false);
            });
        }

        /// <summary>
        /// 設定に応じてリストボタンのアイコンを差し替える
        /// </summary>
        private void CustomListText()
        {
            // Outside Drametia mode the icon and size already set on the object stay unchanged.
            if (Setting.IsDrametia())
            {
                // Resources.Load gives null when no sprite is at this path.
                listButtonImage.sprite = Resources.Load<Sprite>(RESEARCH_ICON_PATH);
                // In Drametia mode the icon is swapped and resized.
                listButtonImageRect.sizeDelta = new Vector2(39.2f, 39.2f);
                listButtonImageRect.anchoredPosition = new Vector2(-17, -19);
            }
        }

        void OnDestroy()
        {
        }
    }
}
