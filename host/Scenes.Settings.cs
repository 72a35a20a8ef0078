// WelcomeScene's settings part: the settings tab and the screens its buttons open (name and password editors, static
// pages, tutorial list, group and licence management), the map master's prefabs, and the Inspector's wiring of them.
using System;
using Jaltalia;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Runs after WelcomeScene(), since Build calls the switch's builder before any part. It
        /// reads the canvasSetting, canvasEdit, canvasTutorialList and name-field values that
        /// WelcomeScene set on SettingControl, so it can't run on its own.
        /// </summary>
        static void WelcomeScene_Settings()
        {
            // GameObject.Find sees active objects only, so the SettingControl root must still be
            // active when this runs; WelcomeScene leaves it active.
            var settings = GameObject.Find("SettingControl").GetComponent<SettingControl>();
            var canvas = settings.canvasSetting;
            // The slash path walks from the root "Base Canvas" down to its child "Tab Labels",
            // which already carries the Tab component from WelcomeScene.
            var tabs = GameObject.Find("Base Canvas/Tab Labels");
            Button(tabs, "Preferences Tab", tabs.GetComponent<Tab>().PressSetting);
            // Each button calls the SettingControl method that has the button's own name, bound
            // through Delegate.CreateDelegate: "Button_password" calls settings.Button_password. A
            // name with no matching parameterless void method makes CreateDelegate throw. Build
            // then logs the error, and every step of this part after that point is skipped.
            foreach (var name in new[] { "Button1", "Button2", "Button3", "Button4", "Button5", "Button6", "Button7", "Button8", "Button9", "Button11", "Button12", "Button_password" })
                Button(canvas, name, (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), settings, name));
            // transform.Find reaches children whether they are active or not, so these modals can
            // be hidden here and still be reached later by path.
            Child(canvas, "Modal").SetActive(false);
            Child(canvas, "AccountDeleteModal").SetActive(false);

            // Screens opened by the buttons, hidden until then.
            settings.wallCanvas = Hidden("wallCanvas");
            settings.canvasConfirm = Hidden("canvasConfirm");
            settings.canvasComplete = Hidden("canvasComplete");
            settings.canvasChangePasswordInput = Hidden("canvasChangePasswordInput");
            settings.canvasChangePasswordComplete = Hidden("canvasChangePasswordComplete");
            // Hidden adds these controllers before it deactivates the roots, so the GetComponent
            // calls below find them. From here on, these screens are reachable only through the
            // fields set here, because GameObject.Find no longer sees them.
            settings.canvasLicense = Hidden("canvasLicense", typeof(SetingTermsControl));
            settings.canvasAppTerms = Hidden("canvasAppTerms", typeof(SetingTermsControl));
            settings.canvasVersion = Hidden("canvasVersion", typeof(SettingVersionControl));
            settings.canvasCompany = Hidden("canvasCompany", typeof(SettingCompanyControl));
            settings.canvasNotice = Hidden("canvasNotice");
            // The licence and terms pages share one wiring. Each page's own SetingTermsControl
            // gets that page's Title and CloseButton, so the two instances stay separate.
            foreach (var page in new[] { settings.canvasLicense, settings.canvasAppTerms })
            {
                var terms = page.GetComponent<SetingTermsControl>();
                terms.textContents = Child<Text>(page, "Title");
                Button(page, "CloseButton", terms.Close);
            }
            var version = settings.canvasVersion.GetComponent<SettingVersionControl>();
            version.textVersion = Child<Text>(settings.canvasVersion, "textVersion");
            Button(settings.canvasVersion, "CloseButton", version.Close);
            Button(settings.canvasCompany, "CloseButton", settings.canvasCompany.GetComponent<SettingCompanyControl>().Close);
            // The notice page closes through SettingControl.closeNotice, not through a component
            // on the page.
            Button(settings.canvasNotice, "CloseButton", settings.closeNotice);

            // Name editor: edit, confirm, complete.
            var rename = settings.canvasEdit.AddComponent<Rename>();
            // Rename is added at run time and given the same wallCanvas, confirm and complete
            // screens that SettingControl holds. It also gets the name InputFields that
            // WelcomeScene found, so both components drive one set of screens.
            rename.canvasEdit = settings.canvasEdit;
            rename.canvasConfirm = settings.canvasConfirm;
            rename.canvasComplete = settings.canvasComplete;
            rename.wallCanvas = settings.wallCanvas;
            rename.inputFieldName = settings.inputFieldName;
            rename.inputFieldNameKana = settings.inputFieldNameKana;
            rename.errorText = Child<Text>(settings.canvasEdit, "errorText");
            rename.errorText2 = Child<Text>(settings.canvasEdit, "errorText2");
            // Button returns the Button component, but the editor keeps its GameObject.
            // ButtonState is then added to that same object.
            rename.buttonRegist = Button(settings.canvasEdit, "buttonRegist", rename.ButtonConfirm).gameObject;
            rename.buttonReturn = Button(settings.canvasEdit, "buttonReturn", rename.ButtonReturn).gameObject;
            rename.buttonRegist.AddComponent<ButtonState>();
            rename.buttonReturn.AddComponent<ButtonState>();
            rename.textNameConfirm = Child<Text>(settings.canvasConfirm, "textNameConfirm");
            rename.textNameKanaConfirm = Child<Text>(settings.canvasConfirm, "textNameKanaConfirm");
            Button(settings.canvasConfirm, "buttonComplete", rename.ButtonComplete);
            Button(settings.canvasConfirm, "buttonModify", rename.ButtonModify);
            // The completion screen's close reuses ButtonReturn, so leaving the flow from the edit
            // screen or the complete screen goes through one method.
            Button(settings.canvasComplete, "buttonClose", rename.ButtonReturn);

            // Password editor.
            var input = settings.canvasChangePasswordInput;
            // PasswordEdit is laid out like Rename: it is added to its input canvas and shares
            // wallCanvas with SettingControl and Rename.
            var password = input.AddComponent<PasswordEdit>();
            password.canvasChangePasswordInput = input;
            password.canvasChangePasswordComplete = settings.canvasChangePasswordComplete;
            // GameObject.Find works here because Dialog() keeps the Canvas_CommonDialog root
            // active and hides only its panel.
            password.canvasCommonDialog = GameObject.Find("Canvas_CommonDialog");
            password.wallCanvas = settings.wallCanvas;
            password.inputField_CurrentPassword = Child<InputField>(input, "inputField_CurrentPassword");
            password.inputField_NewPassword = Child<InputField>(input, "inputField_NewPassword");
            password.inputField_NewPassword2 = Child<InputField>(input, "inputField_NewPassword2");
            password.textError1 = Child<Text>(input, "textError1");
            password.textError3 = Child<Text>(input, "textError3");
            password.buttonRegist = Button(input, "buttonRegist", password.RenameExecute).gameObject;
            password.buttonReturn = Button(input, "buttonReturn", password.ChangePasswordReturnSetting).gameObject;
            password.buttonRegist.AddComponent<ButtonState>();
            password.buttonReturn.AddComponent<ButtonState>();
            // The input screen's return and the completion screen's close both call
            // ChangePasswordReturnSetting.
            Button(settings.canvasChangePasswordComplete, "buttonClose", password.ChangePasswordReturnSetting);

            // Tutorial list: Button2 opens the panel that TutorialList.Close hides.
            var panel = settings.canvasTutorialList.transform.Find("TutorialListPanel").gameObject;
            // canvasTutorialList arrives as the CanvasTutorialList root from WelcomeScene and is
            // replaced by its inactive TutorialListPanel child. After this line the field points
            // at the panel, not at the canvas.
            settings.canvasTutorialList = panel;
            // The Information Bar already has HeaderUserInfo; its Button child gets HelpButton
            // here, and its click goes to HelpButton.On.
            var help = Child(GameObject.Find("Base Canvas"), "InfomationPanel/Information Bar/Button", typeof(HelpButton));
            OnClick(help, help.GetComponent<HelpButton>().On);
            // WelcomeScene added TutorialList and set its scrollView. The grids, the prefabs and
            // the close button are filled in here.
            var list = panel.GetComponent<TutorialList>();
            list.gridLeft = Child(panel, "Scroll View/Viewport/Content/GridLeft");
            list.gridRight = Child(panel, "Scroll View/Viewport/Content/GridRight");
            list.categoryPrefab = Resources.Load<GameObject>("Prefabs/Tutorial/TutorialListCategory");
            // These fields are set on the loaded prefab assets themselves, so copies made from the
            // prefabs carry the text reference, re-pointed to the copy's own child.
            list.categoryPrefab.GetComponent<TutorialListCategory>().textCategory = Child<Text>(list.categoryPrefab, "Text");
            list.itemPrefab = Resources.Load<GameObject>("Prefabs/Tutorial/TutorialListItem");
            list.itemPrefab.GetComponent<TutorialListItem>().textItemName = Child<Text>(list.itemPrefab, "Button/Text");
            Button(panel, "CloseButton", list.Close);
            var checkbox = Child(panel, "Toggle", typeof(TutorialCheckbox)).GetComponent<TutorialCheckbox>();
            // AddVoidPersistentListener registers SaveToggleStatus without an argument, so the
            // toggle's bool value is not passed to it.
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(checkbox.GetComponent<Toggle>().onValueChanged, checkbox.SaveToggleStatus);
            checkbox.gameObject.SetActive(false);
            // The tutorial popup is a separate hidden root; its close button is kept as a
            // GameObject and bound to that popup's own Close.
            list.panelTutorial = Hidden("CanvasTutorial", typeof(TutorialPopup));
            var popup = list.panelTutorial.GetComponent<TutorialPopup>();
            popup.buttonClose = Button(list.panelTutorial, "buttonClose", popup.Close).gameObject;
            // The slides' prefab (its buttonNext / buttonPrev call Tutorial.Next / Prev: the prefab listing).
            var slides = Resources.Load<GameObject>("Prefabs/Tutorial/TutorialContents");
            // As with the list prefabs, the slides prefab's Tutorial fields are set on the asset.
            // buttonPrev and buttonNext are kept as GameObjects.
            var tutorial = slides.GetComponent<Tutorial>();
            tutorial.imageCurrent = Child<Image>(slides, "imageCurrent");
            tutorial.imageNext = Child<Image>(slides, "imageNext");
            tutorial.textTitle = Child<Text>(slides, "textTitle");
            tutorial.buttonPrev = Child(slides, "buttonPrev");
            tutorial.buttonNext = Child(slides, "buttonNext");
            tutorial.prefabPosition = Resources.Load<GameObject>("Prefabs/Tutorial/Position");

            // Group and licence management: the prefab Button12 instantiates.
            var gl = Resources.Load<GameObject>("Prefabs/GroupLicense/GroupLicenseCanvas");
            // modal and confirm are single objects handed to the list and to the three components
            // below, so all of them work on the same two modals.
            GameObject modal = Child(gl, "Modal"), confirm = Child(gl, "ConfirmModal"), content = Child(gl, "GroupLicenseList/Viewport/Content");
            GameObject groups = Child(content, "GroupTable/Records"), licenses = Child(content, "LicenseTable/Records");
            var glList = gl.transform.Find("GroupLicenseList").GetComponent<GroupLicenseList>();
            // Each pair names a GroupLicenseList field and the object it takes. Set finds only
            // non-public instance fields, so a wrong name stops the part with an exception.
            foreach (var (field, value) in new (string, object)[] {
                ("scrollContent", content), ("groupContent", groups), ("licenseContent", licenses), ("licenseList", Child(content, "LicenseTable")),
                ("noGroupsText", Child(content, "GroupTable/NoGroupsText")), ("noLicensesText", Child(content, "LicenseTable/NoLicensesText")),
                ("confirmModal", confirm), ("modal", modal), ("modalTitle", Child<Text>(confirm, "Title")), ("modalFirstText", Child<Text>(confirm, "FirstText")),
                ("item1", Child<Text>(confirm, "Item1")), ("item2", Child<Text>(confirm, "Item2")), ("item3", Child<Text>(confirm, "Item3")),
                ("item4", Child<Text>(confirm, "Item4")), ("item5", Child<Text>(confirm, "Item5")), ("modalLastText", Child<Text>(confirm, "LastText")),
                ("modalEnterBtnTxt", Child<Text>(confirm, "EnterButton/Text")), ("modalEnterBtn", Child<Button>(confirm, "EnterButton")),
                ("modalCloseButton", Child<Button>(confirm, "CloseButton")), ("groupInputButton", Child<Button>(content, "GroupTable/InputGroupCode/Button")),
                ("licenseInputButton", Child<Button>(content, "LicenseTable/InputLicenseKey/Button")) })
                Set(glList, field, value);
            Child<InputField>(content, "GroupTable/InputGroupCode/Input");
            Child<InputField>(content, "LicenseTable/InputLicenseKey/Input");
            // These are the same Text objects the list holds as noGroupsText and noLicensesText;
            // their wording is set on the prefab.
            Child<Text>(content, "GroupTable/NoGroupsText").text = "グループの登録がありません";
            Child<Text>(content, "LicenseTable/NoLicensesText").text = "教材の登録がありません";
            // modal goes to all three components, while confirm goes only to the controller and
            // RegistGroup. RegistGroup and RegistLicense get the same record containers the list
            // holds.
            foreach (var c in new Component[] { gl.GetComponent<GroupLicenseController>(), gl.GetComponent<RegistGroup>(), gl.GetComponent<RegistLicense>() })
                Set(c, "modal", modal);
            Set(gl.GetComponent<GroupLicenseController>(), "confirmModal", confirm);
            Set(gl.GetComponent<RegistGroup>(), "confirmModal", confirm);
            Set(gl.GetComponent<RegistGroup>(), "groupContent", groups);
            Set(gl.GetComponent<RegistLicense>(), "licenseContent", licenses);
            // MapMaster edits prefab assets only. Because it comes last, it is skipped if any
            // earlier step throws.
            MapMaster();
        }

        // The map master's prefabs: the Inspector's references inside each of them.
        static void MapMaster()
        {
            var mm = Resources.Load<GameObject>("Prefabs/MapMaster/MapMasterCanvas");
            var canvas = mm.GetComponent<MapMasterCanvas>();
            // An existing list on the prefab is kept and an empty one is made otherwise, so the
            // field is never null after this.
            canvas.listIndexes = canvas.listIndexes ?? new System.Collections.Generic.List<ListIndex>();
            // Each path is resolved from the prefab's root and stored as a Transform. A path that
            // doesn't resolve stores null.
            foreach (var (field, path) in new[] { ("problemPanelTransform", "BackgroundPanel/ProblemPanel"), ("statusPanelTransform", "StatusPanel"),
                ("listIndexesTransform", "ListIndexes"), ("gradePanelTransform", "StatusPanel/GradePanel"), ("sugorkuImagesTransform", "BackgroundPanel/MapPanel/Sugoroku") })
                Set(canvas, field, mm.transform.Find(path));
            Set(canvas, "itemListButton", Child<Button>(mm, "StatusPanel/ItemListButton"));
            Set(canvas, "introductionButton", Child<Button>(mm, "StatusPanel/IntroductionButton"));
            foreach (var panel in new[] { "ItemPanel", "CharacterPanel" })
            {
                var p = Child<MapMasterCharacterOrItemPanel>(mm, "StatusPanel/" + panel);
                // The field name is the panel name with its first letter lowered: "ItemPanel"
                // gives "itemPanel" and "CharacterPanel" gives "characterPanel".
                Set(canvas, panel.Substring(0, 1).ToLower() + panel.Substring(1), p);
                foreach (var kind in new[] { "Compass", "Scale", "Shoes", "Symbol", "Gold" })
                    Set(p, kind.ToLower() + "DisplayImage", Child<MapMasterImageLoader>(p.gameObject, kind));
            }

            var intro = Resources.Load<GameObject>("Prefabs/MapMaster/MapMasterIntroductionPopupCanvas");
            var popup = intro.GetComponent<MapMasterIntroductionPopupCanvas>();
            Set(popup, "canvas", intro.GetComponent<Canvas>());
            foreach (var button in new[] { "closeButton", "howToPlayTab", "storiesTab", "toTableOfContents", "previousButton", "nextButton", "toCertificateButton", "toStoryButton" })
                Set(popup, button, Child<Button>(intro, "PopupPanel/" + button));
            Set(popup, "popupPanel", Child<Image>(intro, "PopupPanel"));
            Set(popup, "tableOfContents", Child(intro, "PopupPanel/TableOfContents"));
            // TableOfContents is stored twice: as a GameObject in tableOfContents and as a
            // Transform in jumpButtonsTransform.
            Set(popup, "jumpButtonsTransform", intro.transform.Find("PopupPanel/TableOfContents"));
            Set(popup, "toggle", Child<Toggle>(intro, "PopupPanel/Toggle"));
            Set(popup, "pageNumberGameObject", Child(intro, "PopupPanel/PageNumber"));
            Set(popup, "pageNumberText", Child<TMPro.TextMeshProUGUI>(intro, "PopupPanel/PageNumber/Text"));

            var notices = Resources.Load<GameObject>("Prefabs/MapMaster/MapMasterNoticesCanvas");
            Set(notices.GetComponent<MapMasterNoticesCanvas>(), "canvas", notices.GetComponent<Canvas>());
            Set(notices.GetComponent<MapMasterNoticesCanvas>(), "noticesTransform", notices.transform.Find("Notices"));
        }

        static GameObject Hidden(string name, params Type[] components)
        {
            // Root adds the components while the object is active; it is deactivated only
            // afterwards. The returned object is the caller's only handle, because GameObject.Find
            // skips inactive objects.
            var go = Root(name, components);
            go.SetActive(false);
            return go;
        }
    }
}
