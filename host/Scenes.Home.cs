// WelcomeScene's home part: the list and portal tabs, the detail page's parts and the Inspector's wiring of the contents
// prefabs (WorkbookPanel, its block / chapter / section / term rows, the history rows) that the code instantiates.
using Jaltalia;
using Jaltalia.Toc;
using Shapes2D;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Changes to prefabs loaded from Resources apply to every copy instantiated from them
        /// afterwards. Scene objects are found by name, so they must be active when this runs.
        /// </summary>
        static void WelcomeScene_Home()
        {
            // GameObject.Find only sees active objects, so the tab bar has to be active at this
            // point.
            var tabs = GameObject.Find("Base Canvas/Tab Labels");
            // No tab selected in the scene, so that Tab.Start sets up the one it opens.
            tabs.GetComponent<Tab>().selectedTab = -1;
            Button(tabs, "Index Tab", tabs.GetComponent<Tab>().PressList);
            // The portal design's tabs and margin, hidden until Tab.ChangeTabUI shows them.
            Button(tabs, "DrillPlanet Tab", tabs.GetComponent<Tab>().PressDrillPlanet).gameObject.SetActive(false);
            Button(tabs, "Logout Tab", tabs.GetComponent<Tab>().PressLogout).gameObject.SetActive(false);
            Child(tabs, "MarginPanel").SetActive(false);
            Child(GameObject.Find("Base Canvas"), "InfomationPanel/Information Bar/TextCanvasTitle");
            // The consent popup's close button starts off; its toggle turns it on.
            Child<Button>(GameObject.Find("CanvasLearningHistoryPopup"), "Panel/Button").interactable = false;

            // The detail page (DisplayDetail.Start finds these by path).
            var detail = GameObject.Find("DetailCanvas");
            var layout = Child(detail, "DetailBackgroundPanel/DetailPanel/DetailLayoutPanel");
            var review = Child(layout, "DetailHeader/TermReviewButton", typeof(ReviewButton)).GetComponent<ReviewButton>();
            review.reviewButtonText = Child<TMP_Text>(review.gameObject, "Text (TMP)");
            // The string is the field's name on ReviewButton; it has to change with that field.
            Set(review, "isTermReviewButton", true);
            OnClick(review.gameObject, review.LoadScene);
            var title = Child(layout, "DetailHeader/DetailTermName", typeof(VerticalScrollText)).GetComponent<VerticalScrollText>();
            Set(title, "_contentText", Child<Text>(title.gameObject, "Text"));
            var bookmark = Child(layout, "DetailHeader/ButtonBookMark", typeof(ToggleBookmark)).GetComponent<ToggleBookmark>();
            OnClick(bookmark.gameObject, bookmark.Bookmark);
            // The sprite path under Resources is the same one the term rows use.
            Child<Image>(bookmark.gameObject, "Image").sprite = Resources.Load<Sprite>("Images/List/icon_bookmark");
            Child(layout, "DetailHeader/StartButton", typeof(LoadQuestionSceneWithResult));
            Child(layout, "ResultPanel/ResultScrollView", typeof(ResultDetailScrollPanel));
            var close = Child(detail, "DetailBackgroundPanel/ButtonControlePanel/DetailCloseButton", typeof(ButtonCloseDetail));
            OnClick(close, close.GetComponent<ButtonCloseDetail>().OnClick);
            Child(detail, "Blank").SetActive(false);

            // Prefab wiring (project-typed fields and children the Inspector sets).
            var panel = Resources.Load<GameObject>("Prefabs/List/WorkbookPanel");
            var book = panel.GetComponent<Jaltalia.Toc.Workbook>();
            var scroll = panel.transform.Find("Scroll View").gameObject;
            var svc = scroll.GetComponent<ScrollViewController>();
            // Header/Name supplies both the text and the button.
            Set(book, "name", Child<TMP_Text>(panel, "Header/Name"));
            Set(book, "nameButton", Child<Button>(panel, "Header/Name"));
            Set(book, "scrollViewController", svc);
            Set(book, "scrollWheel", scroll.GetComponent<ScrollWheel>());
            Set(book, "listButton", Child<Button>(panel, "Header/ListButton"));
            Set(book, "listButtonText", Child<TMP_Text>(panel, "Header/ListButton/Text"));
            Set(book, "listDialog", Child(panel, "ListDialog"));
            Set(book, "listDialogCloseButton", Child<Button>(panel, "ListDialog/CloseButton"));
            // The field names are built from the side: leftListDialogScrollRect,
            // rightListDialogContent and so on.
            foreach (var side in new[] { "left", "right" })
            {
                var sv = Child(panel, "ListDialog/" + side);
                Set(book, side + "ListDialogScrollRect", sv.GetComponent<ScrollRect>());
                Set(book, side + "ListDialogContent", Child(sv, "Viewport/Content").transform);
                Set(book, side + "ListDialogDownArrow", Child<Button>(sv, "DownArrow"));
            }
            foreach (var item in new[] { "Block", "Chapter", "Section" })
            {
                // For example, listBlockButtonPrefab comes from Prefabs/List/Toc/ListBlockButton.
                Set(book, "list" + item + "ButtonPrefab", Resources.Load<GameObject>("Prefabs/List/Toc/List" + item + "Button"));
                Set(book, "list" + item + "MarginPrefab", Resources.Load<GameObject>("Prefabs/List/Toc/List" + item + "Margin"));
            }
            Set(svc, "scrollRect", scroll.GetComponent<ScrollRect>());
            Set(svc, "viewport", Child(scroll, "Viewport").GetComponent<RectTransform>());
            Set(svc, "content", Child(scroll, "Viewport/Content").GetComponent<RectTransform>());
            // The Toc loads below ask for these same asset paths, so their wiring applies to the
            // prefabs this scroll view instantiates.
            Set(svc, "blockPrefab", Toc("Block"));
            Set(svc, "chapterPrefab", Toc("Chapter"));
            Set(svc, "sectionPrefab", Toc("Section"));
            Set(svc, "termPrefab", Toc("Term"));

            var block = Toc("Block");
            Set(block.GetComponent<Block>(), "name", Child<TMP_Text>(block, "Name"));
            Set(block.GetComponent<Block>(), "rectTransform", block.GetComponent<RectTransform>());

            var chapter = Toc("Chapter");
            var ch = chapter.GetComponent<Jaltalia.Toc.Chapter>();
            Set(ch, "name", Child<TMP_Text>(chapter, "Header/Name"));
            Set(ch, "reviewButton", Child(chapter, "Header/ReviewButton").GetComponent<ReviewButton>());
            // Set on the first ReviewButton found in the chapter's hierarchy.
            ch.GetComponentInChildren<ReviewButton>().reviewButtonText = Child<TMP_Text>(chapter, "Header/ReviewButton/Text (TMP)");
            Set(ch, "sheetButton", Child(chapter, "Header/SheetButton").GetComponent<SheetButton>());
            Set(ch, "originalProgressBar", Bar(chapter, "Header/OriginalProgressBar"));
            Set(ch, "drametiaProgressBar", Bar(chapter, "Header/DrametiaProgressBar"));
            Set(ch, "answeredPercentage", Child<TMP_Text>(chapter, "Header/AnsweredPercentage"));
            Set(ch, "rectTransform", chapter.GetComponent<RectTransform>());

            var section = Toc("Section");
            var se = section.GetComponent<Jaltalia.Toc.Section>();
            Set(se, "rectTransform", section.GetComponent<RectTransform>());
            Set(se, "header", Child(section, "Header"));
            Set(se, "name", Child<TMP_Text>(section, "Header/Name"));
            Set(se, "sheetButton", Child(section, "Header/SheetButton").GetComponent<SheetButton>());
            Set(se, "termsPanel", Child(section, "Terms"));
            // EmptyTerm is wired before the section takes it as its prefab.
            var empty = Toc("EmptyTerm");
            Set(empty.GetComponent<EmptyTermButton>(), "shape", empty.GetComponent<Shape>());
            Set(empty.GetComponent<EmptyTermButton>(), "lockShape", Child<Shape>(empty, "Lock"));
            Set(se, "emptyTermPrefab", empty);

            var term = Toc("Term");
            var tb = term.GetComponent<TermButton>();
            Set(tb, "rectTransform", term.GetComponent<RectTransform>());
            Set(tb, "name", Child<TMP_Text>(term, "Name"));
            Set(tb, "button", term.GetComponent<Button>());
            Set(tb, "originalProgressBar", Bar(term, "OriginalProgressBar"));
            Set(tb, "drametiaProgressBar", Bar(term, "DrametiaProgressBar"));
            Set(tb, "medalImage", Child(term, "Medal"));
            Set(tb, "attention", Child(term, "Attention"));
            Set(tb, "bookmarkIcon", Child(term, "BookmarkIcon"));
            Child<Image>(term, "BookmarkIcon").sprite = Resources.Load<Sprite>("Images/List/icon_bookmark");
            Set(tb, "correctText", Child<Text>(term, "CorrectText"));
            Set(tb, "correctResultText", Child<Text>(term, "CorrectResultText"));
            Set(tb, "answeredResultText", Child<Text>(term, "AnsweredResultText"));
            Set(tb, "shape", term.GetComponent<Shape>());
            Set(tb, "lockPanel", Child(term, "LockPanel"));
            Set(tb, "lockShape", Child<Shape>(term, "LockPanel"));
            Set(tb, "imageDownloadButtonPrefab", Toc("ImageDownloadButton"));
            var progress = Toc("ImageProgress");
            // A prefab's field is pointed at a dialog in the scene.
            progress.GetComponent<ImageDownload>().canvasError = GameObject.Find("Canvas_CommonDialog");
            Set(tb, "imageProgressPrefab", progress);
            Set(tb, "imageProgressTextPrefab", Toc("ImageProgressText"));

            var row = Resources.Load<GameObject>("Prefabs/List/ResultPanel");
            // The result row's bars only need their fill and label; the returned bars are not
            // kept.
            Bar(row, "ResultHeader/OriginalProgressBarDetail");
            Bar(row, "ResultHeader/DrametiaProgressBarDetail");
        }

        static GameObject Toc(string name) { return Resources.Load<GameObject>("Prefabs/List/Toc/" + name); }

        // A progress bar listed in the prefab, with its fill and percent label as children.
        static BaseProgressBar Bar(GameObject prefab, string path)
        {
            // Path is relative to the prefab's root; Fill and Percents are looked up under the bar
            // itself.
            var bar = prefab.transform.Find(path).GetComponent<BaseProgressBar>();
            Set(bar, "fill", Child<RectTransform>(bar.gameObject, "Fill"));
            Set(bar, "percents", Child(bar.gameObject, "Percents"));
            return bar;
        }
    }
}
