/*
 * Runs a two-tab paged popup. One tab is a two-page how-to-play guide. The other is a story
 * section with a contents page (0), story pages 1 to 14 and a certificate page (15). Image paths
 * registered through AddImagePath decide which pages exist and how far the reader may go
 * (reachablePage). Each navigation sets currentPage and calls UpdateAll, which loads the page
 * image and refreshes buttons, contents and page number only once the image arrives. Display opens
 * the popup on how-to-play, and the canvas is raised to sorting order 105 after that first image
 * loads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapMasterIntroductionPopupCanvas : MonoBehaviour
{
    [SerializeField] private Canvas canvas;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button howToPlayTab;
    [SerializeField] private Button storiesTab;
    [SerializeField] private Button toTableOfContents;
    [SerializeField] private Button previousButton;
    [SerializeField] private Button nextButton;
    [SerializeField] private Button toCertificateButton;
    [SerializeField] private Button toStoryButton;
    [SerializeField] private Image popupPanel;
    [SerializeField] private GameObject tableOfContents;
    [SerializeField] private Transform jumpButtonsTransform;
    [SerializeField] private Toggle toggle;
    [SerializeField] private GameObject pageNumberGameObject;
    [SerializeField] private TextMeshProUGUI pageNumberText;

    private int currentPage = 1;
    /// <summary>
    /// Highest page the stories tab lets the reader reach. It starts at 2, is raised by story
    /// paths, and is set to 15 once a certification path is added.
    /// </summary>
    private int reachablePage = 2;
    private LeftTab selectedTab = LeftTab.HowToPlay;
    /// <summary>
    /// Pages that have a jump button named "To" plus the number under jumpButtonsTransform.
    /// </summary>
    private static readonly List<int> JumpIndexes = new List<int>() { 1, 3, 4, 5, 6, 9, 10, 15 };
    private const string StartWithIntroductionKey = "map-master-start-with-introduction";
    private Dictionary<(string, string), string> imagePaths = new Dictionary<(string, string), string>();
    private bool StartWithIntroduction
    {
        get
        {
            bool result;
            var valid = bool.TryParse(PlayerPrefs.GetString(StartWithIntroductionKey), out result);
            // A missing or unparseable stored value is rewritten as true and true is returned, so
            // the introduction is shown by default.
            return (!valid) ? StartWithIntroduction = true : result;
        }
        set
        {
            PlayerPrefs.SetString(StartWithIntroductionKey, value.ToString());
        }
    }
    private string PageNumberText
    {
        set
        {
            pageNumberGameObject.SetActive(value != "");
            pageNumberText.text = value;
        }
    }
    private Canvas canvasWait = null;
    private Canvas mapMasterWaitingCanvas = null;
    private int popupLoadCount;


    private void Start()
    {
        canvas.worldCamera = Camera.main;
        if (!PlayerPrefs.HasKey(StartWithIntroductionKey))
        {
            StartWithIntroduction = true;
        }
        // The toggle means "don't show on start", so it is the inverse of the stored flag.
        toggle.isOn = !StartWithIntroduction;

        canvasWait = GameObject.Find("Canvas_Wait").GetComponent<Canvas>();
        mapMasterWaitingCanvas = GameObject.Find("MapMasterWaitingCanvas").GetComponent<Canvas>();
        AddListeners();
    }

    private void AddListeners()
    {
        // Closing only pushes the canvas to sorting order -1; tab and page state are kept.
        closeButton.onClick.AddListener(() => { canvas.sortingOrder = -1; });
        howToPlayTab.onClick.AddListener(() => { HowToPlayTabOnClick(); });
        storiesTab.onClick.AddListener(() => { StoriesTabOnClick(); });
        toTableOfContents.onClick.AddListener(() => { currentPage = 0; UpdateAll(); });
        previousButton.onClick.AddListener(() => { MovePage(-1); });
        nextButton.onClick.AddListener(() => { MovePage(1); });
        // This button is shown only on story page 14 when the certificate is reachable, so it
        // moves to page 15.
        toCertificateButton.onClick.AddListener(() => { ++currentPage; UpdateAll(); });
        toStoryButton.onClick.AddListener(() => { StoriesTabOnClick(); });
        foreach (var index in JumpIndexes)
        {
            // Each lambda captures its own iteration's index, so each button jumps to its own
            // page.
            jumpButtonsTransform.Find("To" + index).GetComponent<Button>().onClick.AddListener(() => { currentPage = index; UpdateAll(); });
        }
        toggle.onValueChanged.AddListener((bool isOn) => { StartWithIntroduction = !isOn; });
    }

    private void MovePage(int delta)
    {
        // Stories run from the contents page 0 up to 14, or up to reachablePage if that is lower.
        // How-to-play has pages 1 and 2. Steps outside the range are ignored.
        var firstPage = (selectedTab == LeftTab.Stories) ? 0 : 1;
        var lastPage = (selectedTab == LeftTab.Stories) ? Mathf.Min(reachablePage, 14) : 2;
        var page = currentPage + delta;
        if (page < firstPage || lastPage < page)
        {
            return;
        }
        // UpdatePopupImage increments popupLoadCount only when it starts a load, so an unchanged
        // count means the target page has no registered image.
        var loadCount = popupLoadCount;
        var previousPage = currentPage;
        currentPage = page;
        UpdateAll();
        if (popupLoadCount == loadCount)
        {
            // No image is registered for the page, so the shown page stays current.
            currentPage = previousPage;
        }
    }

    private void HowToPlayTabOnClick()
    {
        selectedTab = LeftTab.HowToPlay;
        currentPage = 1;
        UpdateAll();
    }

    private void StoriesTabOnClick()
    {
        selectedTab = LeftTab.Stories;
        currentPage = 0;
        UpdateAll();
    }

    /// <summary>
    /// Everything except the image is refreshed in the load's success callback, so the buttons and
    /// page number change only after the image arrives.
    /// </summary>
    public void UpdateAll()
    {
        UpdatePopupImage();
    }

    private void UpdateAllExceptPopupImage()
    {
        UpdateButtonsAndToggles();
        UpdateTableOfContents();
        UpdatePageNumberText();
    }

    private void UpdateTableOfContents()
    {
        // The contents list shows only on stories page 0.
        var shouldBeDisplayed = selectedTab == LeftTab.Stories && currentPage == 0;
        tableOfContents.SetActive(shouldBeDisplayed);
    }

    private void UpdateButtonsAndToggles()
    {
        var pageIndex = currentPage;
        var stories = selectedTab == LeftTab.Stories;
        storiesTab.interactable = !stories;
        howToPlayTab.interactable = stories;
        toggle.gameObject.SetActive(!stories);
        if (stories)
        {
            toTableOfContents.gameObject.SetActive(pageIndex != 0);
            previousButton.gameObject.SetActive(0 < pageIndex);
            // Next is shown below page 14. It is disabled when the following page is beyond
            // reachablePage; for example, on page 5 with reachablePage 5 it shows but cannot be
            // pressed.
            nextButton.gameObject.SetActive(pageIndex < 14);
            toCertificateButton.gameObject.SetActive(pageIndex == 14 && reachablePage == 15);
            toStoryButton.gameObject.SetActive(false);
            nextButton.interactable = currentPage + 1 <= reachablePage;
        }
        else
        {
            toTableOfContents.gameObject.SetActive(false);
            previousButton.gameObject.SetActive(pageIndex == 2);
            nextButton.gameObject.SetActive(pageIndex == 1);
            toCertificateButton.gameObject.SetActive(false);
            toStoryButton.gameObject.SetActive(pageIndex == 2);
            nextButton.interactable = true;
        }
        foreach (var index in JumpIndexes)
        {
            var jumpButton = jumpButtonsTransform.Find(string.Format("To{0}", index)).GetComponent<Button>();
            // Jump buttons beyond reachablePage are disabled and get a light grey outline instead
            // of black.
            var reachable = index <= reachablePage;
            var outline = jumpButton.GetComponent<Outline>();
            jumpButton.interactable = reachable;
            outline.effectColor = reachable ? new Color(0f, 0f, 0f) : new Color(0.82f, 0.82f, 0.82f);
        }
    }

    private void UpdatePopupImage()
    {
        // Page 0 maps to ("frame","1") and page 15 to ("certification","1"). Any other page maps
        // to the tab's type with the page number; for example, story page 7 maps to ("story","7").
        var type = ((int)selectedTab == 0) ? "how_to_play" : "story";
        var subtype = currentPage.ToString();
        if (currentPage == 0)
        {
            type = "frame";
            subtype = "1";
        }
        else if (currentPage == 15)
        {
            type = "certification";
            subtype = "1";
        }

        if (!imagePaths.ContainsKey((type, subtype)))
        {
            return;
        }
        var imageLoader = popupPanel.GetComponent<MapMasterImageLoader>();
        UnityEngine.Events.UnityAction onSuccess = UpdateAllExceptPopupImage;
        onSuccess += () => { canvasWait.enabled = false; };
        // Only the first load after Display raises the canvas; later page turns leave its sorting
        // order unchanged.
        if (displaying)
        {
            displaying = false;
            onSuccess += () => { canvas.sortingOrder = 105; };
        }
        // The wait canvas is shown only while the map master waiting canvas sits at -1, and it is
        // hidden again when the image arrives.
        if (mapMasterWaitingCanvas.sortingOrder == -1)
        {
            canvasWait.enabled = true;
        }
        ++popupLoadCount;
        StartCoroutine(imageLoader.Load(imagePaths[(type, subtype)], onSuccess));
    }

    private void UpdatePageNumberText()
    {
        if ((int)selectedTab == 0)
        {
            // How-to-play always shows n／2. Stories show n／14 on pages 1 to 14. The number is
            // hidden on the contents and certificate pages, because an empty string deactivates
            // its object.
            PageNumberText = string.Format("{0}／2", currentPage);
        }
        else if (0 < currentPage && currentPage < 15)
        {
            PageNumberText = string.Format("{0}／14", currentPage);
        }
        else
        {
            PageNumberText = "";
        }
    }

    public void Display()
    {
        // Consumed by the next UpdatePopupImage call that starts a load.
        displaying = true;
        HowToPlayTabOnClick();
    }

    public void DisplayIfFlagIsOn()
    {
        if (StartWithIntroduction)
        {
            Display();
        }
    }

    bool displaying;

    /// <summary>
    /// A later call with the same type and subtype replaces the path. A story subtype must parse as
    /// an integer. Thumbnails ("t_" types) load at once into jump button images. "t_certification"
    /// loads into To15 only if a certification path was added earlier, because until then
    /// reachablePage is below 15.
    /// </summary>
    public void AddImagePath(string type, string subtype, string path)
    {
        imagePaths[(type, subtype)] = path;
        if (type == "story")
        {
            reachablePage = Mathf.Max(reachablePage, int.Parse(subtype));
        }
        else if (type == "certification")
        {
            reachablePage = 15;
        }
        else if (type.StartsWith("t_"))
        {
            if (reachablePage < 15 && type == "t_certification")
            {
                return;
            }
            var name = "To" + ((type == "t_certification") ? "15" : subtype) + "/Image";
            var imageLoader = jumpButtonsTransform.Find(name).GetComponent<MapMasterImageLoader>();
            StartCoroutine(imageLoader.Load(path));
        }
    }

    private void OnDestroy()
    {
        canvas = null;
        closeButton = null;
        howToPlayTab = null;
        storiesTab = null;
        toTableOfContents = null;
        previousButton = null;
        nextButton = null;
        toCertificateButton = null;
        toStoryButton = null;
        popupPanel = null;
        tableOfContents = null;
        jumpButtonsTransform = null;
        toggle = null;
        pageNumberGameObject = null;
        pageNumberText = null;
        imagePaths = null;
        canvasWait = null;
        mapMasterWaitingCanvas = null;
    }

    private enum LeftTab
    {
        HowToPlay,
        Stories,
    }
}
