// The scenes the app loads by name: each scene's root objects with the project components they carry, and the
// Inspector's wiring that the code relies on. Engine components and engine-typed fields are left to the stand-in's
// blank rule; children are made only where a screen holds them together.
using System;
using System.Reflection;
using Jaltalia;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEditor.Events;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Every scene, known or not, first gets a root named Main Camera, tagged so that lookups
        /// by the MainCamera tag find it.
        /// </summary>
        public static void Build(string scene)
        {
            var camera = Root("Main Camera");
            camera.tag = "MainCamera";
            // Only the default case clears known, and any matching part sets it again. A scene
            // with parts but no case, such as WebViewScene, still counts as built; only a name
            // with neither logs "No scene".
            bool known = true;
            // The case builders run outside any try, so an exception in one leaves Build before
            // any part runs.
            switch (scene)
            {
                case "LoginScene2": LoginScene2(); break;
                case "WelcomeScene": WelcomeScene(); break;
                case "LoadingScene": Root("ImageDownload").AddComponent<ImageDownload>().canvasError = Dialog(); break;
                case "StudyScene": StudyScene(); break;
                case "KariScene": Root("Kari").AddComponent<Kari>().canvasCommonDialog = Dialog(); break;
                case "RegistScene": Root("Regist").AddComponent<Jaltalia.Regist.Regist>().canvasCommonDialog = Dialog(); break;
                case "RegistLinkScene": Root("RegistLink").AddComponent<RegistLink>().canvasCommonDialog = Dialog(); break;
                default: known = false; break;
            }
            // Parts of a scene written beside it (host/Scenes.<Part>.cs): static void <Scene>_<Part>().
            foreach (var part in typeof(Scenes).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                if (part.Name.StartsWith(scene + "_") && part.GetParameters().Length == 0)
                {
                    known = true;
                    // Invoke wraps a part's exception in TargetInvocationException. Catching it
                    // per part logs the inner exception and lets the remaining parts run.
                    try { part.Invoke(null, null); }
                    catch (TargetInvocationException e) { Console.Error.WriteLine(part.Name + ": " + e.InnerException); }
                }
            if (!known) Console.Error.WriteLine("No scene " + scene);
        }

        static void LoginScene2()
        {
            var dialog = Dialog();
            var go = Root("Login");
            var login = go.AddComponent<Login>();
            // loggerPrefab is private, so it goes through Set; public fields are assigned
            // directly.
            Set(login, "loggerPrefab", Resources.Load<GameObject>("Prefabs/Common/Logger"));
            login.canvasError = dialog;
            login.canvasSplash = Root("canvasSplash");
            login.canvasLoading = Root("canvasLoading");
            // Only the splash stays active; the loading and login canvases start hidden.
            login.canvasLoading.SetActive(false);
            login.imageLoadingTitle = Child<Image>(login.canvasLoading, "imageLoadingTitle");
            login.imageProgressBg = Child<Image>(login.canvasLoading, "imageProgressBg");
            login.imageProgress = Child<Image>(login.canvasLoading, "imageProgress");
            login.imageProgressText = Child<Text>(login.canvasLoading, "imageProgressText");
            login.canvasLogin = Root("canvasLogin");
            login.canvasLogin.SetActive(false);
            login.inputFieldId = Child<InputField>(login.canvasLogin, "inputFieldId");
            login.inputFieldPassword = Child<InputField>(login.canvasLogin, "inputFieldPassword");
            login.buttonLogin = Button(login.canvasLogin, "buttonLogin", login.OnButtonClick).gameObject;
            login.buttonLogin.AddComponent<ButtonState>();
            Button(login.canvasLogin, "buttonSignup", login.OnSignupButtonClick);
            Button(login.canvasLogin, "buttonForgot", login.PressForgot);
            // The trial login: its button installs the sample, then enters the app; loading hides it (OnLoadingCanvasSetting).
            login.canvasTrialLogin = Root("canvasTrialLogin");
            // buttonTrialLogin gets two persistent listeners, loadSample first and WelcomeScene
            // second, and UnityEvent runs persistent calls in the order they were added.
            OnClick(Button(login.canvasTrialLogin, "buttonTrialLogin", login.loadSample).gameObject, login.WelcomeScene);
        }

        static void WelcomeScene()
        {
            // The dialog root stays active, so the settings part can reach Canvas_CommonDialog
            // with GameObject.Find.
            Dialog();
            Root("Canvas_Wait").AddComponent<Canvas>();
            Root("WorkbooksManager", typeof(WorkbooksManager), typeof(LoadMasterDataFromJson), typeof(LoadAndSaveSheets),
                typeof(LoadAndSaveBookMarks), typeof(LoadResults));
            var tutorials = Root("CanvasTutorialList");
            // The panel is hidden, so the settings part reaches it with transform.Find under this
            // root.
            var tutorialPanel = Child(tutorials, "TutorialListPanel", typeof(TutorialList));
            tutorialPanel.SetActive(false);
            Set(tutorialPanel.GetComponent<TutorialList>(), "scrollView", Child(tutorialPanel, "Scroll View", typeof(ScrollWheel)));
            Child(Root("CanvasLearningHistoryPopup"), "Panel").SetActive(false);
            var baseCanvas = Root("Base Canvas");
            Child(baseCanvas, "InfomationPanel/Information Bar", typeof(HeaderUserInfo));
            Child(baseCanvas, "Tab Labels", typeof(Tab));
            Child(baseCanvas, "Icon");
            Root("WorkbooksCanvas", typeof(BlocksList));
            Root("DetailCanvas", typeof(DisplayDetail));
            var sheet = Root("SheetCanvas", typeof(SheetInitializer));
            Child(sheet, "SheetBackgroundPanel/SheetPanel/SheetLayoutPanel/SheetContent/Scroll View/Viewport/Content/Panel/Button", typeof(SheetSendButton));
            // These SettingControl fields are read by WelcomeScene_Settings, which replaces
            // canvasTutorialList with the inner panel.
            var settings = Root("SettingControl", typeof(SettingControl)).GetComponent<SettingControl>();
            settings.canvasSetting = Root("CanvasSetting");
            settings.canvasTutorialList = tutorials;
            settings.canvasEdit = Root("canvasEdit");
            settings.canvasEdit.SetActive(false);
            settings.inputFieldName = Child<InputField>(settings.canvasEdit, "inputFieldName");
            settings.inputFieldNameKana = Child<InputField>(settings.canvasEdit, "inputFieldNameKana");
            Child(Root("TopCanvas", typeof(TopCanvasController)), "TopPanel");
            Root("CanvasAnnounce");
            Root("announce", typeof(AnnounceList)).GetComponent<AnnounceList>().textPrefab1 = Resources.Load<GameObject>("Prefabs/Announce/AnnounceTitle");
            Root("MessageGetMinutes", typeof(MessageGetMinutes)).tag = "GetMessages";
            Root("StudySceneDataObject", typeof(StudySceneData));
            Root("BadgeManager", typeof(BadgeManager));
            Root("SearchWorkbook", typeof(SearchWorkbook));
            Root("QuestionResultCalc", typeof(QuestionResultCalc));
        }

        static void StudyScene()
        {
            Dialog();
            Root("CanvasWaitCircle");
            Root("Manager", typeof(Manager));
            Root("QuizSetting", typeof(QuizSetting));
            Root("SaveSetting", typeof(SaveSetting));
            foreach (var kind in new[] { "Select", "Word", "Essay", "Marker", "Tap", "Freeline", "DND", "Combi" })
            {
                // For "Select", this makes roots SelectSetting and SelectSaveSetting, each with
                // the type of that name looked up in the Jaltalia assembly.
                Root(kind + "Setting", Type.GetType(kind + "Setting, Jaltalia"));
                Root(kind + "SaveSetting", Type.GetType(kind + "SaveSetting, Jaltalia"));
            }
            Root("CommonSkillDraw", typeof(CommonSkillDraw));
            Root("Controller", typeof(Controller));
        }

        // Canvas_CommonDialog: the app's dialog, its panel (Panel_Common, as TapController finds it) hidden until a
        // message is shown.
        static GameObject Dialog()
        {
            // Every call makes a new Canvas_CommonDialog root. The returned root is what callers
            // store as canvasError or canvasCommonDialog.
            var go = Root("Canvas_CommonDialog");
            var d = go.AddComponent<CommonDialog>();
            d.canvas = go;
            d.panel = Child(go, "Panel_Common");
            d.panel.SetActive(false);
            d.textMessage = Child<Text>(d.panel, "textMessage");
            d.button0 = Button(d.panel, "button0", d.pressButton1).gameObject;
            d.button1 = Button(d.panel, "button1", d.pressButton1).gameObject;
            d.button2 = Button(d.panel, "button2", d.pressButton2).gameObject;
            // Each button's text is looked up under that button, not under the panel.
            d.textButton0 = Child<Text>(d.button0, "textButton0");
            d.textButton1 = Child<Text>(d.button1, "textButton1");
            d.textButton2 = Child<Text>(d.button2, "textButton2");
            d.imageBg = Child(d.panel, "imageBg");
            return go;
        }

        static GameObject Root(string name, params Type[] components)
        {
            // The object is created at the scene's top level and is active; with no types given,
            // it is a plain object.
            var go = new GameObject(name);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        // A child at PATH under parent (missing steps made blank), with the given components.
        static GameObject Child(GameObject parent, string path, params Type[] components)
        {
            // The path is slash-separated and relative to parent, and inactive children are found
            // too, which the hidden panels need.
            var go = parent.transform.Find(path).gameObject;
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        static T Child<T>(GameObject parent, string path) where T : Component
        {
            // Only the component is returned; if the object has no T, GetComponent gives null.
            return parent.transform.Find(path).GetComponent<T>();
        }

        // A private [SerializeField] field, as the Inspector sets it.
        static void Set(object target, string field, object value)
        {
            // Only non-public instance fields match, so a public field or a base class's private
            // field is not found. GetField then returns null and SetValue throws.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        // A button whose onClick the Inspector wires to handler, a method of a component in the scene.
        static Button Button(GameObject parent, string path, UnityAction handler)
        {
            // Button returns the Button component so that callers can keep it or its GameObject.
            var b = Child<Button>(parent, path);
            OnClick(b.gameObject, handler);
            return b;
        }

        static void OnClick(GameObject button, UnityAction handler)
        {
            // AddPersistentListener comes from the editor API and adds a serialized listener after
            // any already on onClick, the way an Inspector entry does.
            UnityEventTools.AddPersistentListener(button.GetComponent<Button>().onClick, handler);
        }
    }
}
