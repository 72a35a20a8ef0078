/*
 * Drives the settings screen: Start finds its buttons by child name, rewrites the terms, privacy
 * and license texts through WorkbooksManager, and hides or moves buttons by the login kind stored
 * in PlayerPrefs and by CustomSettingCanvas. Each button handler disables the main buttons and
 * opens a sub-canvas, and most store this component in the static instance so a sub-screen's close
 * can call EnableButtons, whose counter lets Update re-enable the buttons twelve frames later.
 * Account deletion is wired only for logged-in users outside a group; it posts a withdraw request
 * and maps the reply code to a dialog or a return to LoginScene2.
 */
using UnityEngine;
using UnityEngine.UI;
using Jaltalia;
using UnityEngine.SceneManagement;

// 設定制御
namespace Jaltalia {
    public class SettingControl : MonoBehaviour {
        // Canvas
        public GameObject canvasTutorialList;
        public GameObject canvasAppTerms;
        public GameObject canvasCompany;
        public GameObject canvasVersion;
        public GameObject canvasLicense;
        public GameObject canvasNotice;
        public GameObject canvasSetting;
        // 名前編集
        public GameObject wallCanvas;
        public GameObject canvasEdit;
        public InputField inputFieldName;
        public InputField inputFieldNameKana;
        public GameObject canvasConfirm;
        public GameObject canvasComplete;
        // パスワード変更
        public GameObject canvasChangePasswordInput;
        public GameObject canvasChangePasswordComplete;

        // ボタン
        Button button1, button2, button3, button4, button6, button7, button8, button9, button11, buttonpass, button12,button13;

        /// <summary>
        /// Section headings on the settings canvas; Start finds them by name and
        /// CustomSettingCanvas hides both in its alternate layout.
        /// </summary>
        GameObject settingTitle, otherTitle;
        
        // Buttonのクリックを禁止するメソッド
        public void DisableButtons()
        {
            // Turns off the Button components so clicks are ignored; Update turns the same nine
            // buttons back on once cnt passes 12.
            button1.enabled = false;
            button2.enabled = false;
            button3.enabled = false;
            button4.enabled = false;
            button6.enabled = false;
            button7.enabled = false;
            button8.enabled = false;
            button9.enabled = false;
            buttonpass.enabled = false;
            
        }

        /// <summary>
        /// Set by the handlers that open a sub-screen and cleared by EnableButtons; it lets a
        /// sub-screen's close handler, such as SettingVersionControl.Close, reach this component
        /// without holding a reference.
        /// </summary>
        public static SettingControl instance;

        // Buttonのクリック禁止を解除するメソッド
        public static void EnableButtons()
        {
            // Does nothing unless a handler stored instance first, and clears it after one use, so
            // a second close call in a row cannot restart the re-enable countdown.
            if(instance != null)
            {
                instance.enableButton();
                instance = null;
            }
        }

        // フレーム単位で制御するためのもの
        public int cnt = 0;
        /// <summary>
        /// Arms the delayed re-enable: cnt at 0 means idle, and any positive value makes Update
        /// count frames from it.
        /// </summary>
        public void enableButton()
        {
            cnt = 1;
        }

        /// <summary>
        /// Found once in Start; the text rewriting there needs a WorkbooksManager in the scene, or
        /// the calls on manager throw.
        /// </summary>
        WorkbooksManager manager;
        // Start
        void Start()
        {
            // Every lookup below uses Find with an exact child name, so renaming a child in the
            // scene makes the following .gameObject access throw.
            manager = FindObjectOfType<WorkbooksManager>();
            button1 = canvasSetting.transform.Find("Button1").gameObject.GetComponent<Button>();
            button2 = canvasSetting.transform.Find("Button2").gameObject.GetComponent<Button>();
            button3 = canvasSetting.transform.Find("Button3").gameObject.GetComponent<Button>();
            button4 = canvasSetting.transform.Find("Button4").gameObject.GetComponent<Button>();
            button6 = canvasSetting.transform.Find("Button6").gameObject.GetComponent<Button>();
            button7 = canvasSetting.transform.Find("Button7").gameObject.GetComponent<Button>();
            button8 = canvasSetting.transform.Find("Button8").gameObject.GetComponent<Button>();
            button9 = canvasSetting.transform.Find("Button9").gameObject.GetComponent<Button>();
            button11 = canvasSetting.transform.Find("Button11").gameObject.GetComponent<Button>();
            buttonpass = canvasSetting.transform.Find("Button_password").gameObject.GetComponent<Button>();
            button12 = canvasSetting.transform.Find("Button12").gameObject.GetComponent<Button>();
            button13 = canvasSetting.transform.Find("Button13").gameObject.GetComponent<Button>();
            settingTitle = canvasSetting.transform.Find("SettingTitle").gameObject;
            otherTitle = canvasSetting.transform.Find("OtherTitle").gameObject;
            // Needs button13 and the modal children of canvasSetting, so it must come after the
            // lookups above.
            SettingButton13();

            // 規約文表示の置き換え
            var contents = canvasAppTerms.transform.Find("Panel/Scroll View/Viewport/Content/AppRule").GetComponent<TMPro.TMP_Text>();
            // Each of the three texts is read, passed through manager.ExchangemanathinkaText and
            // written back once per Start; the text objects are found by their full path under the
            // scroll content.
            string txt = contents.text;
            contents.text = manager.ExchangemanathinkaText(txt);

            var contents_privacy = canvasAppTerms.transform.Find("Panel/Scroll View/Viewport/Content/PrivacyPolicy").GetComponent<TMPro.TMP_Text>();
            string txt_privacy = contents_privacy.text;
            contents_privacy.text = manager.ExchangemanathinkaText(txt_privacy);

            var contents_licsense = canvasLicense.transform.Find("Panel/Scroll View/Viewport/Content/LicenseText").GetComponent<Text>();
            string txt_licsense = contents_licsense.text;
            contents_licsense.text = manager.ExchangemanathinkaText(txt_licsense);

            PlayerPrefs.Save();

            // An external_user value of 1 takes precedence over apple-id-login. External users
            // lose the password button and button12 takes its slot; with an apple-id-login key of
            // any value, both the password and name-edit buttons are hidden and button12 takes
            // button1's slot. Slots are copied as world positions.
            if (PlayerPrefs.GetInt("external_user", 0) == 1) {
                buttonpass.gameObject.SetActive(false);
                button12.gameObject.transform.position = buttonpass.gameObject.transform.position;
            } else if (PlayerPrefs.HasKey("apple-id-login")) {
                buttonpass.gameObject.SetActive(false);
                button1.gameObject.SetActive(false);
                button12.gameObject.transform.position = button1.gameObject.transform.position;
            }
            // The title lives on a shared information bar outside this canvas; Button12 rewrites
            // it, so title must be set here before any click. GameObject.Find returns null when
            // the bar is absent, which makes the next line throw.
            GameObject bar = GameObject.Find("Base Canvas/InfomationPanel/Information Bar");
            Transform objs = bar.transform;
            title = objs.transform.Find("TextCanvasTitle").GetComponent<Text>();
            // Dialog used for every account-deletion reply; it must be in the scene before a
            // withdraw reply arrives.
            ca = FindObjectOfType<CommonDialog>();
            // This runs after the login-type layout above, so on the Drametia build its fixed
            // positions replace those moves.
            CustomSettingCanvas();
        }
        // Update is called once per frame
        void Update()
        {
            // Counts frames after enableButton set cnt to 1: cnt reaches 13 on the twelfth Update,
            // passes the check and is reset to 0, so the buttons return twelve frames after the
            // request.
            if(cnt > 0)
            {
                cnt++;
                // 約0.2秒
                if(cnt > 12)
                {
                    cnt = 0;
                    button1.enabled = true;
                    button2.enabled = true;
                    button3.enabled = true;
                    button4.enabled = true;
                    button6.enabled = true;
                    button7.enabled = true;
                    button8.enabled = true;
                    button9.enabled = true;
                    buttonpass.enabled =true;
                   
                }
            }
        }
        //「名前編集」ボタンクリック
        public void Button1()
        {
            // Opens the name editor over a wall canvas, with the wall sorted at 100 and the editor
            // at 150 so the editor draws on top. enableButton runs right away, so the main buttons
            // come back twelve frames later while the editor is still open; instance is not set
            // here.
            DisableButtons();
            wallCanvas.SetActive(true);
            wallCanvas.GetComponent<Canvas>().sortingOrder = 100;
            canvasEdit.SetActive(true);
            canvasEdit.GetComponent<Canvas>().sortingOrder = 150;
            inputFieldName.gameObject.SetActive(true);
            inputFieldNameKana.gameObject.SetActive(true);
            enableButton();
        }
        //「チュートリアル」ボタンクリック
        public void Button2()
        {
            DisableButtons();
            // Storing this component lets a close handler that calls EnableButtons restart the
            // buttons; if instance is not set, that call does nothing and the buttons stay
            // disabled.
            instance = this;
            canvasTutorialList.SetActive(true);
        }
        //「ライセンス」ボタンクリック
        public void Button3()
        {
            DisableButtons();
            instance = this;
            canvasLicense.SetActive(true);
        }
        //「アプリ利用規約」ボタンクリック
        public void Button4()
        {
            DisableButtons();
            instance = this;
            canvasAppTerms.SetActive(true);
            canvasAppTerms.GetComponent<SetingTermsControl>().SetText("アプリ利用規約");    // キャンバスタイトルを修正
            // スクロール位置初期化
            canvasAppTerms.transform.Find("Panel/Scroll View").gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
            // Setting verticalNormalizedPosition to 1 above scrolls to the top. Only one of the
            // three content blocks is left active, so the same canvas shows the app rules here
            // and, from Button9, the privacy policy.
            canvasAppTerms.transform.Find("Panel/Scroll View/Viewport/Content/TextContents").gameObject.SetActive(false);
            canvasAppTerms.transform.Find("Panel/Scroll View/Viewport/Content/PrivacyPolicy").gameObject.SetActive(false);
            canvasAppTerms.transform.Find("Panel/Scroll View/Viewport/Content/AppRule").gameObject.SetActive(true);
        }
        //「コンテンツ利用規約」ボタンクリック
        public void Button5()
        {
            DisableButtons();
            instance = this;
            canvasAppTerms.SetActive(true);
            canvasAppTerms.GetComponent<SetingTermsControl>().SetText("コンテンツ利用規約");    // キャンバスタイトルを修正
        }
        //「バージョン情報」ボタンクリック
        public void Button6()
        {
            DisableButtons();
            instance = this;
            canvasVersion.SetActive(true);
        }
        //「運営者情報」ボタンクリック
        public void Button7()
        {
            DisableButtons();
            instance = this;
            canvasCompany.SetActive(true);
        }
        //「ログアウト」ボタンクリック
        public void Button8()
        {
            DisableButtons();
            // Logout removes only the token and user keys, so other PlayerPrefs such as
            // external_user remain. The scene loads directly, without the FadeManager fade used
            // after account deletion, and the buttons are left disabled because the scene is
            // replaced.
            PlayerPrefs.DeleteKey("token");
            PlayerPrefs.DeleteKey("user");
            Destroy(GameObject.Find("WorkbooksManager"));
            CacheControl.ClearLoginDictionaryData();
            SceneManager.LoadScene ("LoginScene2");
        }
        //「プライバシーポリシー」ボタンクリック
        public void Button9()
        {
            DisableButtons();
            instance = this;
            canvasAppTerms.SetActive(true);
            canvasAppTerms.GetComponent<SetingTermsControl>().SetText("プライバシーポリシー");    // キャンバスタイトルを修正
            // スクロール位置初期化
            canvasAppTerms.transform.Find("Panel/Scroll View").gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
            canvasAppTerms.transform.Find("Panel/Scroll View/Viewport/Content/TextContents").gameObject.SetActive(false);
            canvasAppTerms.transform.Find("Panel/Scroll View/Viewport/Content/AppRule").gameObject.SetActive(false);
            // Mirror of Button4, with AppRule hidden and PrivacyPolicy shown.
            canvasAppTerms.transform.Find("Panel/Scroll View/Viewport/Content/PrivacyPolicy").gameObject.SetActive(true);
        }
        //「お知らせ」ボタンクリック
        public void Button11()
        {
            DisableButtons();
            instance = this;
            canvasNotice.SetActive(true);
        }
        //「お知らせ」クローズ
        public void closeNotice()
        {
            // Closes the notice from this component and re-enables the buttons through the same
            // instance path as the other sub-screens.
            EnableButtons();
            canvasNotice.SetActive(false);
        }
        //「パスワード変更」ボタンクリック
        public void Button_password()
        {
            // Uses the same layering and immediate enableButton as Button1, with the password
            // input canvas in place of the name editor.
            DisableButtons();
            wallCanvas.SetActive(true);
            wallCanvas.GetComponent<Canvas>().sortingOrder = 100;
            canvasChangePasswordInput.SetActive(true);
            canvasChangePasswordInput.GetComponent<Canvas>().sortingOrder = 150;
            enableButton();
        }
            //「グループライセンス」ボタンクリック
        public void Button12()
        {
            DisableButtons();
            instance = this;
            // Writes to the information-bar title found in Start before loading the group license
            // canvas.
            title.text = "教材管理";

            // The new canvas renders against the camera tagged MainCamera; FindGameObjectWithTag
            // returns null when no object has that tag, which would throw on GetComponent.
            Camera camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            // Canvasを生成して教材教則の子オブジェクトに追加し、worldCameraにメインカメラを設定
            CreateGameObject("GroupLicenseCanvas").GetComponent<Canvas>().worldCamera = camera;
            
        }
        /// <summary>
        /// Information-bar title, assigned at the end of Start.
        /// </summary>
        Text title;

        // Canvasを生成して教材教則の子オブジェクトに追加
        // 教材教則はInstantiate先であらかじめ設定されているCanvasをworldCameraで参照しているため、
        // ここでGetComponentしても取得できない
        public GameObject CreateGameObject(string prefabName)
        {
            // The prefab path is fixed, so prefabName only names the new object, and null becomes
            // an empty name. This local hides the static instance field, which stays unchanged. If
            // Resources.Load finds nothing, the cast yields null and Instantiate throws.
            GameObject instance = Instantiate((GameObject)Resources.Load("Prefabs/GroupLicense/GroupLicenseCanvas"));
            instance.name = prefabName ?? "";
            return instance;
        }
        //「アカウント削除」ボタンクリック
        CommonDialog ca;
        /// <summary>
        /// Called once from Start, so each listener below is added only once. Logged-out users
        /// never see the button, and group members see it but cannot press it. Everyone else gets a
        /// button that opens the confirmation modal, whose enter button sends the withdraw request
        /// and whose close button hides both modal objects.
        /// </summary>
        private void SettingButton13()
        {
            AccessToken token = new AccessToken();
            // ログイン時のみ削除処理使用可能
            if (token.exists())
            {
                // グループライセンスを保持しているユーザーは削除出来ない
                if (IsBelongingToGroup())
                {
                    button13.interactable = false;
                }
                else
                {
                    button13.interactable = true;
                    // The modal objects are looked up only in this branch, so modal and
                    // accountDeleteModal stay null for users who cannot reach the listeners.
                    accountDeleteModal = canvasSetting.transform.Find("AccountDeleteModal").gameObject;
                    modal = canvasSetting.transform.Find("Modal").gameObject;
                    button13.onClick.AddListener(() =>
                    {
                        modal.SetActive(true);
                        accountDeleteModal.SetActive(true);
                    });

                    accountDeleteModal.transform.Find("EnterButton").gameObject.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        DeleteAccount();
                    });

                    accountDeleteModal.transform.Find("CloseButton").gameObject.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        modal.SetActive(false);
                        accountDeleteModal.SetActive(false);
                    });
                }
            }
            else
            {
                button13.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Set only by SettingButton13, and only when deletion is allowed.
        /// </summary>
        GameObject modal, accountDeleteModal;

        /// <summary>
        /// ユーザーがグループ所属中かを判定
        /// </summary>
        /// <returns>true : 所属中、 false : 個人</returns>
        private bool IsBelongingToGroup()
        {
            // True only when the key exists and holds 1; a missing key or any other value counts
            // as an individual user.
            bool result = false;
            if (PlayerPrefs.HasKey("IsBelongingToGroup") && PlayerPrefs.GetInt("IsBelongingToGroup") == 1)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// アカウント削除
        /// </summary>
        private void DeleteAccount()
        {
            // Loads the stored token into a fresh AccessToken and posts USER_WITHDRAW with an
            // empty body. The reply arrives later through OnDeleteAccountSuccess or
            // OnDeleteAccountFailure, and the modal is not closed here.
            AccessToken token = new AccessToken();
            token.load();
            Api api = new Api();
            api.Call(ApiCode.USER_WITHDRAW, "POST", "", new Api.OnSuccess(OnDeleteAccountSuccess), new Api.OnFailure(OnDeleteAccountFailure), token, null);
        }

        /// <summary>
        /// アカウント削除成功時の処理
        /// </summary>
        public void OnDeleteAccountSuccess(JsonNode node, string resText = null)
        {
            // まだ削除処理がされていないかつ、
            // 個人ライセンス or 期限切れグループライセンス 保持状態だった
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                // Codes.SUCCESS leaves at once, clearing the cache and showing no dialog.
                ReturnToLoginSceneWithCacheClear();
            }
            // 既に削除済みであった
            else if (node["code"].GetInt() == 104001)
            {
                // The dialog's OK callback performs the scene change, so nothing happens until the
                // user confirms.
                ca.initialize("このユーザーは既に削除されています。", "OK", ReturnToLoginSceneWithCacheClear);
            }
            // グループライセンスを保持していた
            else if (node["code"].GetInt() == 104002)
            {
                // カレントユーザーのグループライセンスが期限切れになったときと同様に、
                // ログイン前に遷移させる
                ca.initialize("すでにグループに所属しているため削除できません。\n情報を更新します。", "OK", ReturnToLoginScene);
            }
            else
            {
                // ここから下は、サーバーからのレスポンスコードが不正だった場合
                OnDeleteAccountFailure(resText);
            }
        }

        /// <summary>
        /// アカウント削除失敗時の処理
        /// </summary>
        public void OnDeleteAccountFailure(string resText)
        {
            // 通信の途中でオフラインになった、レスポンス不正等の場合
            if (resText == null)
            {
                // A null resText, which is also what an unknown code passes on when no response
                // text was given, shows the connection message; any non-null text shows the
                // generic one. Both dialogs only close, and the user stays on the settings screen.
                ca.initialize("送信に失敗しました。\nインターネットに接続して再度お試しください。", "OK");
            }
            // サーバーでエラーが発生した場合
            else
            {
                ca.initialize("送信に失敗しました。", "OK");
            }
        }

        private void ReturnToLoginSceneWithCacheClear()
        {
            // Clears CacheControl before leaving, unlike ReturnToLoginScene. The null check lets
            // the scene change go ahead when no WorkbooksManager object is found.
            CacheControl.Clear();
            GameObject manager = GameObject.Find("WorkbooksManager");
            if (manager != null)
            {
                Destroy(manager);
                manager = null;
            }

            FadeManager.Instance.LoadScene("LoginScene2", 0.250f);
        }

        private void ReturnToLoginScene()
        {
            // Same as ReturnToLoginSceneWithCacheClear except that CacheControl data is kept.
            GameObject manager = GameObject.Find("WorkbooksManager");
            if (manager != null)
            {
                Destroy(manager);
                manager = null;
            }
            
            FadeManager.Instance.LoadScene("LoginScene2", 0.250f);
        }
        // 小ぶんバージョンの時は基本設定のみ
        private void CustomSettingCanvas(){
            // Places the remaining buttons by anchored position in a fixed grid, with columns at x
            // -472, 77 and 626 and rows at y 260, 119 and -27. The third column holds only button6
            // and button9.
            if(Setting.IsDrametia()){
                 button1.gameObject.SetActive(false);
                 button12.gameObject.SetActive(false);
                 buttonpass.gameObject.SetActive(false);

                 settingTitle.SetActive(false);
                otherTitle.SetActive(false);

                button2.GetComponent<RectTransform>().anchoredPosition = new Vector2(-472, 260);
                button3.GetComponent<RectTransform>().anchoredPosition = new Vector2(-472, 119);
                button8.GetComponent<RectTransform>().anchoredPosition = new Vector2(-472, -27);

                button4.GetComponent<RectTransform>().anchoredPosition = new Vector2(77, 260);
                button7.GetComponent<RectTransform>().anchoredPosition = new Vector2(77, 119);
                button13.GetComponent<RectTransform>().anchoredPosition = new Vector2(77, -27);

                button6.GetComponent<RectTransform>().anchoredPosition = new Vector2(626, 260);
                button9.GetComponent<RectTransform>().anchoredPosition = new Vector2(626, 119);
            }
        }
    }
}
