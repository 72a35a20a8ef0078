/*
 * Drives the main screen's tab bar. Each Press method highlights one tab button, dims the others,
 * enables that tab's canvas, disables the rest, sets the title text and stores the tab's key under
 * PREV_LIST_DISPLAY in PlayerPrefs. Start caches scene objects by name and path, loads the
 * information-bar sprites and adjusts the tabs when Setting.IsDrametia() is true. It then reads
 * the stored key back to reopen the last tab. selectedTab holds the current tab number (0 top, 1
 * list, 2 message, 3 announce, 4 setting) and lets a repeated press return early, but only after
 * any GroupLicenseCanvas has been destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{
    public class Tab : MonoBehaviour
    {
        /// <summary>
        /// Tab number chosen at startup; Start fills it from GetInitialTabNum, dispatches on it and
        /// then sets it back to 0.
        /// </summary>
        public static int initialTab;
        private GameObject tabTop, tabIndex, tabMessage, tabAnnounce, tabSetting, tabDrillPlanet, tabLogout, marginPanel;
        private Canvas bookShelfCanvas, workbooksCanvas;
        public GameObject tabContentsMessage;
        public int selectedTab;
        public GameObject messageUnreadTopicCircle;
        public Text messageUnreadTopicNum;
        public GameObject sendMessage;
        private MessageGetMinutes messageGetMinutes;
        [SerializeField]
        private GameObject canvasMessage;
        [SerializeField]
        private GameObject canvasMessagePopup;
        private Transform messagePanel, messageContent;
        private GameObject canvasAnnounce;
        private Transform announceContent;
        private GameObject backBookShelfCanvas;
        private Text canvasTitle;
        private CommonDialog ca;
        private string cbtIconPath = "Images/List/cbt_logo_1";
        private Image drametiaImage;
        /// <summary>
        /// Resources paths of the information-bar icons; the keys are the names passed to
        /// ChangeInformationBarUI and must match those of drametiaIconSpriteDict.
        /// </summary>
        private Dictionary<string, string> drametiaIconPathDict = new Dictionary<string, string>()
        {
            { "home", "Images/List/icon_home_drametia" },
            { "workbook", "Images/List/icon_workbook_drametia" },
            { "announce", "Images/List/icon_announce_drametia" },
        };
        /// <summary>
        /// The null entries are replaced by loaded sprites in Start; the three keys must exist so
        /// that ContainsKey in ChangeInformationBarUI accepts them.
        /// </summary>
        private Dictionary<string, Sprite> drametiaIconSpriteDict = new Dictionary<string, Sprite>()
        { 
            { "home", null },
            { "workbook", null },
            { "announce", null },
        };

        /// <summary>
        /// Order matters: the tab children must be found before ChangeTabUI runs, and the sprites,
        /// canvases, message panel and title text must be cached before the Press method at the
        /// end, because those methods use the cached fields directly.
        /// </summary>
        public void Start()
        {
            messageGetMinutes = new MessageGetMinutes();
            // Transform.Find with a plain name searches only direct children, so each tab button
            // must sit directly under this object.
            tabTop = gameObject.transform.Find("Top Tab").gameObject;
            tabIndex = gameObject.transform.Find("Index Tab").gameObject;
            tabMessage = gameObject.transform.Find("Messages Tab").gameObject;
            tabAnnounce = gameObject.transform.Find("Notifications Tab").gameObject; ;
            tabSetting = gameObject.transform.Find("Preferences Tab").gameObject; ;
            tabDrillPlanet = gameObject.transform.Find("DrillPlanet Tab").gameObject; ;
            tabLogout = gameObject.transform.Find("Logout Tab").gameObject; ;
            marginPanel = gameObject.transform.Find("MarginPanel").gameObject; ;
            // A path given to GameObject.Find starts from a root object, here Base Canvas.
            GameObject informationBar = GameObject.Find("Base Canvas/InfomationPanel/Information Bar");
            backBookShelfCanvas = informationBar.transform.Find("BackBookShelf").gameObject;
            canvasTitle = informationBar.transform.Find("TextCanvasTitle").GetComponent<Text>();
            // Runs before drametiaImage is looked up and does not depend on it; it only swaps the
            // base icon.
            CustomIconCBT();
            drametiaImage = informationBar.transform.Find("DrametiaImage").GetComponent<Image>();
            drametiaIconSpriteDict["home"] = Resources.Load<Sprite>(drametiaIconPathDict["home"]);
            drametiaIconSpriteDict["workbook"] = Resources.Load<Sprite>(drametiaIconPathDict["workbook"]);
            drametiaIconSpriteDict["announce"] = Resources.Load<Sprite>(drametiaIconPathDict["announce"]);
            bookShelfCanvas = GameObject.Find("BookShelfCanvas").GetComponent<Canvas>();
            workbooksCanvas = GameObject.Find("WorkbooksCanvas").GetComponent<Canvas>();
            // Hidden at start; EnableMessage shows it and DisableMessage hides it again.
            sendMessage.SetActive(false);
            messagePanel = canvasMessage.transform.Find("MessagePanel");
            messageContent = messagePanel.transform.Find("Scroll View/Viewport/Content");
            canvasAnnounce = GameObject.Find("CanvasAnnounce");
            announceContent = canvasAnnounce.transform.Find("AnnouncePanel/Scroll View/Viewport/Content");
            ca = GameObject.Find("Canvas_CommonDialog").GetComponent<CommonDialog>();
            // Tab captions are looked up from SentenceController by key.
            tabTop.transform.Find("Text").GetComponent<Text>().text = SentenceController.sentence.TabText("dashboad");
            tabIndex.transform.Find("Text").GetComponent<Text>().text = SentenceController.sentence.TabText("workbook");
            tabAnnounce.transform.Find("Text").GetComponent<Text>().text = SentenceController.sentence.TabText("announce");
            tabSetting.transform.Find("Text").GetComponent<Text>().text = SentenceController.sentence.TabText("setting");
            ChangeTabUI();
            initialTab = tabTop == null ? 1 : 0;
            // A stored key that is missing or unknown gives 0, the top tab; for example, a stored
            // "map-master" gives 1, so PressList runs.
            initialTab = GetInitialTabNum();
            // selectedTab is updated only after this dispatch, so each Press method compares
            // against the value selectedTab held before Start. When the two match, that method
            // returns early right after DestroyGroupLicenseCanvas.
            if (initialTab == 0)
            {
                PressTop();
            }
            if (initialTab == 1)
            {
                PressList();
            }
            if (initialTab == 2)
            {
                PressMessage();
            }
            if (initialTab == 3)
            {
                PressAnnounce();
            }
            if (initialTab == 4)
            {
                PressSetting();
            }
            if (initialTab == 5)
            {
                // Tab 5 has no button of its own; DisplayPersonalSales opens the group license
                // screen under the setting tab.
                DisplayPersonalSales();
            }
            selectedTab = initialTab;
            // The static is cleared after use, and selectedTab keeps the opened tab.
            initialTab = 0;
        }

        /// <summary>
        /// Shows the top tab and records "dashboard"; the information-bar icon switches to the
        /// "home" sprite and the bookshelf canvas is sent behind.
        /// </summary>
        public void PressTop()
        {
            // Runs before the early return, so pressing the current tab still closes an open
            // GroupLicenseCanvas.
            DestroyGroupLicenseCanvas();
            if (selectedTab == 0) return;
            On(tabTop);
            Off(tabIndex);
            Off(tabMessage);
            Off(tabAnnounce);
            Off(tabSetting);
            EnableTop();
            DisableWorkbooks();
            DisableMessage();
            DisableAnnounce();
            DisableSetting();
            SetCanvasLabel(SentenceController.sentence.TabText("dashboad"));
            ChangeInformationBarUI("home");
            SetActiveCanvasTitleUI(false);
            selectedTab = 0;
            PlayerPrefs.SetString("PREV_LIST_DISPLAY", "dashboard");
            BookShelfCanvasActive(false);
        }

        /// <summary>
        /// A vertical normalized position of 1 is the top of the scroll content, so the view opens
        /// scrolled to the top.
        /// </summary>
        private void ResetScrollRect(ScrollRect sr)
        {
            sr.verticalNormalizedPosition = 1;
        }

        private void SetActiveCanvasTitleUI(bool isList)
        {
            canvasTitle.gameObject.SetActive(true);
            backBookShelfCanvas.SetActive(false);
        }

        public void PressList()
        {
            // A stored "map-master" is kept rather than overwritten, so that mode is remembered;
            // both keys map to tab 1 in GetInitialTabNum. This runs before the early return, so it
            // takes effect even when the list tab is already selected.
            if(PlayerPrefs.GetString("PREV_LIST_DISPLAY", "list") != "map-master")
            {
                PlayerPrefs.SetString("PREV_LIST_DISPLAY", "list");
            }
            DestroyGroupLicenseCanvas();
            if (selectedTab == 1) return;
            // tabTop is null-checked before each use in this method.
            if (tabTop != null)
            {
                Off(tabTop);
            }
            On(tabIndex);
            Off(tabMessage);
            Off(tabAnnounce);
            Off(tabSetting);
            if (tabTop != null)
            {
                DisableTop();
            }
            EnableWorkbooks();
            DisableMessage();
            DisableAnnounce();
            DisableSetting();
            SetCanvasLabel(SentenceController.sentence.TabText("workbook"));
            ChangeInformationBarUI("workbook");
            selectedTab = 1;
            SetActiveCanvasTitleUI(false);
            // Only the list tab raises the bookshelf canvas to the front.
            BookShelfCanvasActive(true);
        }

        public void PressMessage()
        {
            DestroyGroupLicenseCanvas();
            if (selectedTab == 2) return;
            // Messages are fetched only when the view actually switches to this tab, because this
            // call comes after the early return.
            messageGetMinutes.GetMessage();
            if (tabTop != null)
            {
                Off(tabTop);
            }
            Off(tabIndex);
            On(tabMessage);
            Off(tabAnnounce);
            Off(tabSetting);
            if (tabTop != null)
            {
                DisableTop();
            }
            DisableWorkbooks();
            EnableMessage();
            DisableAnnounce();
            DisableSetting();
            // This label is a literal. The message tab does not call ChangeInformationBarUI, so
            // the information bar keeps whichever icon the previous tab set.
            SetCanvasLabel("メッセージ");
            selectedTab = 2;
            PlayerPrefs.SetString("PREV_LIST_DISPLAY", "message");
            SetActiveCanvasTitleUI(false);
            BookShelfCanvasActive(false);
        }

        public void PressAnnounce()
        {
            DestroyGroupLicenseCanvas();
            if (selectedTab == 3) return;
            if (tabTop != null)
            {
                Off(tabTop);
            }
            Off(tabIndex);
            Off(tabMessage);
            On(tabAnnounce);
            Off(tabSetting);
            if (tabTop != null)
            {
                DisableTop();
            }
            DisableWorkbooks();
            DisableMessage();
            EnableAnnounce();
            DisableSetting();
            SetCanvasLabel(SentenceController.sentence.TabText("announce"));
            ChangeInformationBarUI("announce");
            selectedTab = 3;
            PlayerPrefs.SetString("PREV_LIST_DISPLAY", "announce");
            SetActiveCanvasTitleUI(false);
            BookShelfCanvasActive(false);
        }

        public void PressSetting()
        {
            DestroyGroupLicenseCanvas();
            // The label and title are refreshed before the early return, so they update even when
            // tab 4 is already selected, for example after DisplayPersonalSales has put its own
            // title there.
            SetCanvasLabel(SentenceController.sentence.TabText("setting"));
            SetActiveCanvasTitleUI(false);
            if (selectedTab == 4) return;
            if (tabTop != null)
            {
                Off(tabTop);
            }
            Off(tabIndex);
            Off(tabMessage);
            Off(tabAnnounce);
            On(tabSetting);
            if (tabTop != null)
            {
                DisableTop();
            }
            DisableWorkbooks();
            DisableMessage();
            DisableAnnounce();
            EnableSetting();
            selectedTab = 4;
            PlayerPrefs.SetString("PREV_LIST_DISPLAY", "setting");
            BookShelfCanvasActive(false);
        }

        public void PressDrillPlanet()
        {
            TransitionDrillPlanet();
        }

        public void TransitionDrillPlanet()
        {
            // Application.OpenURL passes the fixed address to the platform to open outside the
            // app.
            Application.OpenURL("https://drill.partner-portal.example/?req=cbt");
        }

        /// <summary>
        /// Does nothing unless Setting.IsDrametia() is true.
        /// </summary>
        public void PressLogout()
        {
            // Kobunがログインしているかどうか
            if (Setting.IsDrametia())
            {
                string logoutUrl = "https://student.partner-portal.example/logout/index.html";
                // ログアウト先URLが無ければログアウトのみ
                if (string.IsNullOrEmpty(logoutUrl))
                {
                    GameObject.FindObjectOfType<SettingControl>().Button8();
                }
                else
                {
                    // ログアウト先にリダイレクト
                    Login.RedirectDrametia(logoutUrl);
                }
            }
        }

        /// <summary>
        /// A higher sortingOrder draws later, on top: 101 places the bookshelf canvas above
        /// canvases with lower orders, and -1 places it behind those at 0 or above.
        /// </summary>
        private void BookShelfCanvasActive(bool isActive)
        {
            if (isActive)
            {
                bookShelfCanvas.sortingOrder = 101;
            }
            else
            {
                bookShelfCanvas.sortingOrder = -1;
            }
        }

        /// <summary>
        /// Opens the group license screen as tab 5. SettingControl creates the GroupLicenseCanvas
        /// and gives it the main camera as its world camera. The setting tab button is highlighted
        /// while every tab canvas, including the settings canvas, is disabled.
        /// </summary>
        private void DisplayPersonalSales()
        {
            GameObject Canvas = GameObject.FindObjectOfType<SettingControl>().CreateGameObject("GroupLicenseCanvas");
            Camera mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            Canvas.GetComponent<UnityEngine.Canvas>().worldCamera = mainCamera;
            GameObject detailObject = GameObject.Find("CanvasTutorialList").transform.Find("TutorialListPanel").gameObject;
            GameObject historyObject = GameObject.Find("CanvasLearningHistoryPopup").transform.Find("Panel").gameObject;
            // If the tutorial list panel or the learning history panel is open, the new list's
            // ScrollWheel component is disabled.
            if (
                detailObject.activeSelf 
                || historyObject.activeSelf
                )
            {
                Canvas.transform.Find("GroupLicenseList").GetComponent<ScrollWheel>().enabled = false;
            }

            SetCanvasLabel("教材管理");
            SetActiveCanvasTitleUI(false);
            if (tabTop != null)
            {
                Off(tabTop);
            }
            Off(tabIndex);
            Off(tabMessage);
            Off(tabAnnounce);
            On(tabSetting);
            if (tabTop != null)
            {
                DisableTop();
            }
            DisableWorkbooks();
            DisableMessage();
            DisableAnnounce();
            DisableSetting();
            selectedTab = 4;
            // This records "setting", not "personal-sales", so a later start reopens tab 4 through
            // PressSetting rather than this screen.
            PlayerPrefs.SetString("PREV_LIST_DISPLAY", "setting");
        }

        /// <summary>
        /// ボタンの表示オン
        /// </summary>
        /// <param name="obj">切り替えるGame Object</param>
        private void On(GameObject obj)
        {
            // Highlights a tab button by changing its background and text colors and showing the
            // OnImage child in place of OffImage. The button must have children named Text,
            // OnImage and OffImage.
            obj.GetComponent<Image>().color = new Color(144, 144, 144, 144);
            obj.transform.Find("Text").gameObject.GetComponent<Text>().color = new Color(0.23f, 0.27f, 0.33f, 144);
            obj.transform.Find("OnImage").gameObject.SetActive(true);
            obj.transform.Find("OffImage").gameObject.SetActive(false);
        }

        /// <summary>
        /// ボタンの表示オフ
        /// </summary>
        /// <param name="obj">切り替えるGame Object</param>
        private void Off(GameObject obj)
        {
            // The reverse of On: the background becomes fully transparent and OffImage is shown
            // instead of OnImage.
            obj.GetComponent<Image>().color = new Color(144, 144, 144, 0);
            obj.transform.Find("Text").gameObject.GetComponent<Text>().color = new Color(144, 144, 144, 144);
            obj.transform.Find("OnImage").gameObject.SetActive(false);
            obj.transform.Find("OffImage").gameObject.SetActive(true);
        }

        /// <summary>
        /// 「今日の問題」画面を表示
        /// </summary>
        private void EnableTop()
        {
            // The scroll view is reset to the top before the canvas is enabled, and TopPanel is
            // activated as well.
            GameObject topCanvas = GameObject.Find("TopCanvas");
            ScrollRect sr = topCanvas.transform.Find("Scroll View").gameObject.GetComponent<ScrollRect>();
            ResetScrollRect(sr);
            topCanvas.GetComponent<Canvas>().enabled = true;
            GameObject.Find("TopPanel").gameObject.SetActive(true);
        }

        /// <summary>
        /// 「今日の問題」画面を非表示
        /// </summary>
        private void DisableTop()
        {
            GameObject.Find("TopCanvas").GetComponent<Canvas>().enabled = false;
        }

        /// <summary>
        /// 「問題一覧」画面を表示
        /// </summary>
        private void EnableWorkbooks()
        {
            workbooksCanvas.enabled = true;
            // 問題一覧画面に戻るときに、次の詳細へボタンを変更する
            GameObject detailCanvas = GameObject.Find("DetailCanvas");
            // DetailCanvas may be absent here. When it is present, its close button text is
            // changed and the canvas is hidden, so returning to the list does not leave a detail
            // view over it.
            if (detailCanvas != null)
            {
                GameObject detailCloseButton = detailCanvas.transform.Find("DetailBackgroundPanel/ButtonControlePanel/DetailCloseButton").gameObject;
                if (detailCloseButton != null)
                {
                    detailCloseButton.GetComponent<ButtonCloseDetail>().changeButtonCloseText();
                }
                detailCanvas.GetComponent<Canvas>().enabled = false;
            }
            // The sheet view is closed as well whenever the list is shown.
            GameObject.Find("SheetCanvas").GetComponent<Canvas>().enabled = false;
        }

        /// <summary>
        /// 「問題一覧」画面を非表示
        /// </summary>
        private void DisableWorkbooks()
        {
            workbooksCanvas.enabled = false;
            GameObject.Find("DetailCanvas").GetComponent<Canvas>().enabled = false;
            GameObject.Find("SheetCanvas").GetComponent<Canvas>().enabled = false;
        }

        /// <summary>
        /// 設定画面を表示
        /// </summary>
        private void EnableSetting()
        {
            GameObject.Find("CanvasSetting").GetComponent<Canvas>().enabled = true;
        }

        /// <summary>
        /// 設定画面を非表示
        /// </summary>
        private void DisableSetting()
        {
            GameObject.Find("CanvasSetting").GetComponent<Canvas>().enabled = false;
        }

        /// <summary>
        /// メッセージ画面を表示
        /// </summary>
        private void EnableMessage()
        {
            canvasMessage.GetComponent<Canvas>().enabled = true;
            canvasMessagePopup.GetComponent<Canvas>().enabled = true;
            // Every child of the message panel is activated, and the child named Scroll View is
            // scrolled back to the top.
            foreach (Transform child in messagePanel.transform)
            {
                child.gameObject.SetActive(true);
                if(child.name == "Scroll View")
                {
                    ScrollRect sr = child.gameObject.GetComponent<ScrollRect>();
                    ResetScrollRect(sr);
                }
            }

            sendMessage.SetActive(true);

            // The latest item whose Image child is active is clicked so it opens at once; see
            // FindInitialDisplayObj for how that item is chosen.
            GameObject initialDisplayObj = FindInitialDisplayObj(messageContent);
            if (initialDisplayObj != null) DisplayInitialObj(initialDisplayObj);
        }
        /// <summary>
        /// メッセージ画面を非表示
        /// </summary>
        private void DisableMessage()
        {
            canvasMessage.GetComponent<Canvas>().enabled = false;
            canvasMessagePopup.GetComponent<Canvas>().enabled = false;
            // Mirrors EnableMessage by deactivating every child of the message panel.
            foreach (Transform child in messagePanel.transform)
            {
                child.gameObject.SetActive(false);
            }

            sendMessage.SetActive(false);
        }
        /// <summary>
        /// お知らせ画面を表示
        /// </summary>
        private void EnableAnnounce()
        {
            // The list is rebuilt by DispList each time, because every other tab calls
            // DisableAnnounce, which erases it.
            AnnounceList announceList = GameObject.Find("announce").GetComponent<AnnounceList>();
            announceList.DispList();
            announceList.ResetScroll();
            // As in EnableMessage, one announcement is auto-clicked when a candidate exists.
            GameObject initialDisplayObj = FindInitialDisplayObj(announceContent);
            if (initialDisplayObj != null) DisplayInitialObj(initialDisplayObj);
        }
        /// <summary>
        /// お知らせ画面を非表示
        /// </summary>
        private void DisableAnnounce()
        {
            GameObject.Find("announce").GetComponent<AnnounceList>().EraseList();
        }

        private void SetCanvasLabel(string title)
        {
            canvasTitle.text = title;
        }

        /// <summary>
        /// Maps the stored PREV_LIST_DISPLAY key to a tab number: "list" and "map-master" both give
        /// 1, "personal-sales" gives 5, and a missing or unrecognised value gives 0.
        /// </summary>
        private int GetInitialTabNum()
        {
            if (PlayerPrefs.GetString("PREV_LIST_DISPLAY") == "dashboard") return 0;
            if (PlayerPrefs.GetString("PREV_LIST_DISPLAY") == "list" || PlayerPrefs.GetString("PREV_LIST_DISPLAY") == "map-master") return 1;
            if (PlayerPrefs.GetString("PREV_LIST_DISPLAY") == "message") return 2;
            if (PlayerPrefs.GetString("PREV_LIST_DISPLAY") == "announce") return 3;
            if (PlayerPrefs.GetString("PREV_LIST_DISPLAY") == "setting") return 4;
            if (PlayerPrefs.GetString("PREV_LIST_DISPLAY") == "personal-sales") return 5;
            return 0;
        }

        /// <summary>
        /// Looks up the canvas by tag. If a GroupLicenseCanvas exists, it is destroyed and
        /// SettingControl.EnableButtons is called; if none exists, nothing happens.
        /// </summary>
        private void DestroyGroupLicenseCanvas()
        {
            var groupLicenseCanvas = GameObject.FindGameObjectWithTag("GroupLicenseCanvas");
            if (groupLicenseCanvas)
            {
                Destroy(groupLicenseCanvas);
                groupLicenseCanvas = null;
                SettingControl.EnableButtons();
            }
        }

        /// <summary>
        /// Scans the children from last to first and returns the first one whose Image child is
        /// active. Example: for children A, B, C with only B's Image active, the result is B. If
        /// none is active, the loop ends on index 0, so A is returned. With no children, the result
        /// is null.
        /// </summary>
        private GameObject FindInitialDisplayObj(Transform parentTransform)
        {
            GameObject initialDisplayObj = null;
            List<GameObject> childList = new List<GameObject>();
            foreach(Transform childTransform in parentTransform)
            {
                childList.Add(childTransform.gameObject);
            }
            int childCount = childList.Count;
            if (childCount != 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    initialDisplayObj = childList[childCount - 1 - i];
                    if (initialDisplayObj.transform.Find("Image").gameObject.activeSelf)
                    {
                        return initialDisplayObj;
                    }
                }
                return initialDisplayObj;
            }
            return initialDisplayObj;
        }

        /// <summary>
        /// Invoking onClick runs the item's button listeners as if the item had been tapped.
        /// </summary>
        private void DisplayInitialObj(GameObject initialDisplayObj)
        {
            // FindInitialDisplayObj()でnullのときもあるからnullチェック
            if (initialDisplayObj != null)
                initialDisplayObj.GetComponent<Button>().onClick.Invoke();
        }

        private void CustomIconCBT()
        {
            if (Setting.IsDrametia())
            {
                GameObject.Find("Base Canvas/Icon").GetComponent<Image>().sprite = Resources.Load<Sprite>(cbtIconPath);
            }
        }

        /// <summary>
        /// For Drametia users, messages and settings are replaced by logout and drill tabs. The
        /// margin panel is turned on and then off again, so it always ends up inactive.
        /// </summary>
        private void ChangeTabUI()
        {
            if (Setting.IsDrametia())
            {
                tabMessage.SetActive(false);
                tabSetting.SetActive(false);
                marginPanel.SetActive(true);
                tabLogout.SetActive(true);
                tabDrillPlanet.SetActive(true);
                marginPanel.SetActive(false);

                // ドリルプラネット機能が無効の場合
                if (Login.DrillPlanetEnabled == false)
                {
                    tabDrillPlanet.SetActive(false);
                    return;
                }
                // Reached only when the drill planet feature is on; the tab then gets its own
                // sprite.
                tabDrillPlanet.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/List/a2/drill-planet-tab");
            }
        }

        /// <summary>
        /// Greys out the logout tab by disabling its Button and halving the alpha of its image and
        /// text.
        /// </summary>
        private void ChangeTrialDrametiaLogoutUI()
        {
            tabLogout.GetComponent<Button>().enabled = false;
            tabLogout.transform.Find("Image").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
            tabLogout.GetComponentInChildren<Text>().color = new Color(1, 1, 1, 0.5f);
        }

        /// <summary>
        /// Applies only when Setting.IsDrametia() is true. A known key shows drametiaImage with
        /// that sprite, with "home" placed at y -5 and the other keys at y 0. Any other name hides
        /// the image.
        /// </summary>
        private void ChangeInformationBarUI(string name = "")
        {
            // DrametiaUserの場合、情報バーのアイコンを変更する
            if (Setting.IsDrametia())
            {
                drametiaImage.gameObject.SetActive(true);
                if (drametiaIconSpriteDict.ContainsKey(name))
                {
                    drametiaImage.sprite = drametiaIconSpriteDict[name];
                    var drametiaImageRectTransform = drametiaImage.GetComponent<RectTransform>();
                    if (name == "home")
                    {
                        drametiaImageRectTransform.anchoredPosition = new Vector2(drametiaImageRectTransform.anchoredPosition.x, -5);
                    }
                    else
                    {
                        drametiaImageRectTransform.anchoredPosition = new Vector2(drametiaImageRectTransform.anchoredPosition.x, 0);
                    }
                }
                else
                {
                    drametiaImage.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Clears each reference-type instance field when the component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            tabTop = null;
            tabIndex = null;
            tabMessage = null;
            tabAnnounce = null;
            tabSetting = null;
            tabDrillPlanet = null;
            tabLogout = null;
            marginPanel = null;
            bookShelfCanvas = null;
            workbooksCanvas = null;
            tabContentsMessage = null;
            messageUnreadTopicCircle = null;
            messageUnreadTopicNum = null;
            sendMessage = null;
            messageGetMinutes = null;
            canvasMessage = null;
            canvasMessagePopup = null;
            messagePanel = null;
            messageContent = null;
            canvasAnnounce = null;
            announceContent = null;
            backBookShelfCanvas = null;
            canvasTitle = null;
            ca = null;
            cbtIconPath = null;
            drametiaImage = null;
            drametiaIconPathDict = null;
            drametiaIconSpriteDict = null;
        }
    }
}
