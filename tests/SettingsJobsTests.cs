/*
 * Tests for the settings screens, the tutorial list, group and licence handling and the map
 * master, driven through Run commands (click, type, drag, call, wait, show) whose returned screen
 * text is checked. They also check PlayerPrefs, the current Scene() and files under App. Each test
 * calls Serve and Boot before signing in, and most use Settings to sign in and open the
 * preferences tab. Some steps Boot again or sign in again to show that a change made earlier in
 * the test is kept.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using Jaltalia;
using UnityEngine;
using Xunit;

// The settings, tutorial, licence and map-master jobs (J29–J36) on the host's path.
public class SettingsJobsTests : HostJob
{
    // Signs in and opens the settings tab.
    static void Settings(string id, string password)
    {
        // The tab click comes after LogIn, so it acts on the screen that sign-in leaves.
        LogIn(id, password);
        Run("click \"Base Canvas/Tab Labels/Preferences Tab\"");
    }

    [Fact]
    public void J29_RenameChecksTheNameAndKanaThenChangesItOnTheServer()
    {
        Serve();
        Boot();
        Settings("hanako@example.com", "hanako-pass1");
        // The type command ends in a space with no text after it, so the name is blank. Ending
        // with a show makes Run return the edit canvas text.
        string screen = Run("click CanvasSetting/Button1", "type canvasEdit/inputFieldName ", "click canvasEdit/buttonRegist", "show canvasEdit");
        Assert.Contains("errorText: \"名前を入力してください\"", screen);
        // Kana typed in Latin letters triggers the second error line, which is separate from the
        // name error.
        screen = Run("type canvasEdit/inputFieldName 鈴木 花子", "type canvasEdit/inputFieldNameKana suzuki", "click canvasEdit/buttonRegist", "show canvasEdit");
        Assert.Contains("errorText2: \"※名前ふりがなは", screen);
        screen = Run("type canvasEdit/inputFieldNameKana すずき はなこ", "click canvasEdit/buttonRegist", "show canvasConfirm");
        Assert.Contains("textNameConfirm: \"鈴木 花子\"", screen);
        screen = Run("click canvasConfirm/buttonComplete", "show");
        Assert.Contains("canvasComplete", screen);
        Assert.Contains("UserName: \"鈴木 花子\"", screen);

        // A fresh Boot must still show the new name, so the change has to come back from the
        // server, not from the screen that was just edited.
        Boot();
        Assert.Contains("UserName: \"鈴木 花子\"", Run("show \"Base Canvas\""));
    }

    [Fact]
    public void J30_ChangePasswordChecksTheRulesAndTheCurrentPassword()
    {
        Serve();
        Boot();
        Settings("hanako@example.com", "hanako-pass1");
        // p ends in a slash to prefix field paths; TrimEnd('/') turns it back into the canvas name
        // for show.
        const string p = "canvasChangePasswordInput/";
        // With the current password empty and a six-character new password, two errors appear at
        // once: textError1 and textError3.
        string screen = Run("click CanvasSetting/Button_password", "type " + p + "inputField_NewPassword short!", "type " + p + "inputField_NewPassword2 short!",
            "click " + p + "buttonRegist", "show " + p.TrimEnd('/'));
        Assert.Contains("textError1: \"※現在のパスワードを入力してください\"", screen);
        Assert.Contains("textError3: \"※パスワードは８～２４文字", screen);
        // The two new fields now differ (hanako-pass2 and short!), so the mismatch message
        // replaces the length message on textError3.
        screen = Run("type " + p + "inputField_CurrentPassword wrong-pass", "type " + p + "inputField_NewPassword hanako-pass2",
            "click " + p + "buttonRegist", "show " + p.TrimEnd('/'));
        Assert.Contains("textError3: \"※パスワードが一致しません\"", screen);
        // With the new fields matching, only the current password is left to check, and the wrong
        // one is refused.
        screen = Run("type " + p + "inputField_NewPassword2 hanako-pass2", "click " + p + "buttonRegist", "show " + p.TrimEnd('/'));
        Assert.Contains("textError1: \"※パスワードが違います\"", screen);
        screen = Run("type " + p + "inputField_CurrentPassword hanako-pass1", "click " + p + "buttonRegist", "show");
        Assert.Contains("canvasChangePasswordComplete", screen);

        // Button8 signs out, as J33 checks, so the old and new passwords can each be tried at
        // sign-in.
        Run("click canvasChangePasswordComplete/buttonClose", "wait 1", "click CanvasSetting/Button8");
        Assert.Contains("ログインに失敗しました", LogIn("hanako@example.com", "hanako-pass1"));
        // Closes the failure dialog so the next sign-in starts from the login screen.
        Run("click Canvas_CommonDialog/Panel_Common/button0");
        LogIn("hanako@example.com", "hanako-pass2");
        Assert.Equal("WelcomeScene", Scene());
    }

    [Fact]
    public void J31_TutorialListOpensSlidesThatTurnAndTheCheckboxIsKept()
    {
        Serve();
        Boot();
        LogIn("hanako@example.com", "hanako-pass1");
        const string panel = "CanvasTutorialList/TutorialListPanel";
        string screen = Run("show " + panel);
        Assert.Contains("Text: \"はじめに\"", screen);
        Assert.Contains("Text: \"名前とパスワードの変更\"", screen);
        // Ticking the toggle and closing the list stores IsCheckedDisableHelpDisplay as 1 in
        // PlayerPrefs.
        Run("click " + panel + "/Toggle", "click " + panel + "/CloseButton", "wait 1");
        Assert.Equal(1, PlayerPrefs.GetInt("IsCheckedDisableHelpDisplay"));

        Run("click \"Base Canvas/Tab Labels/Preferences Tab\"", "click CanvasSetting/Button2");
        // Opens the first item in the left grid. Its slides start on image No1-1, and next and
        // previous move between No1-1 and No1-2.
        screen = Run("click \"" + panel + "/Scroll View/Viewport/Content/GridLeft/TutorialListItem(Clone)/Button\"", "show CanvasTutorial");
        Assert.Contains("imageCurrent: image No1-1", screen);
        Assert.Contains("textTitle: \"ログイン\"", screen);
        Assert.Contains("imageCurrent: image No1-2", Run("click \"CanvasTutorial/TutorialContents(Clone)/buttonNext\"", "wait 1", "show CanvasTutorial"));
        Assert.Contains("imageCurrent: image No1-1", Run("click \"CanvasTutorial/TutorialContents(Clone)/buttonPrev\"", "wait 1", "show CanvasTutorial"));
        // After closing, show reports "no active object" for the slides canvas.
        Assert.Contains("no active object", Run("click CanvasTutorial/buttonClose", "show CanvasTutorial"));
    }

    [Fact]
    public void J35_GroupsAndLicencesAreListedAClassIsJoinedAndCancelledKeysAreRefused()
    {
        Serve();
        Boot();
        Settings("hanako@example.com", "hanako-pass1");
        string screen = Run("click CanvasSetting/Button12", "show GroupLicenseCanvas");
        Assert.Contains("NoGroupsText: \"グループの登録がありません\"", screen);
        Assert.Contains("Text: \"英語ワーク パッケージ\"", screen);
        Assert.Contains("〜2024.03.31\"", screen);

        // A group code opens a confirm modal that names the group before the application is sent.
        screen = Run("type InputGroupCode/Input SAKURA2", "click InputGroupCode/Button", "show GroupLicenseCanvas/ConfirmModal");
        Assert.Contains("Item3: \"グループ名：　1年2組\"", screen);
        Assert.Contains("グループ所属申請が完了しました。", Run("click GroupLicenseCanvas/ConfirmModal/EnterButton", "show Canvas_CommonDialog"));
        screen = Run("click Canvas_CommonDialog/Panel_Common/button0", "show GroupLicenseCanvas");
        // Removing "\r" lets the newline-and-indent pattern match whatever line endings the screen
        // text uses.
        Assert.Contains("GroupName\n                Text: \"1年2組\"", screen.Replace("\r", ""));
        Assert.Contains("Applying", screen);
        // The pending application leaves exactly one file in the host's Groups folder.
        Assert.Single(Directory.GetFiles(Path.Combine(App, "Groups")));

        // Cancelling the application through its Applying button and confirming brings back the
        // empty-groups text, and the folder empties.
        Run("click GroupTable/Records/GroupRecord1/Applying/Button", "click GroupLicenseCanvas/ConfirmModal/EnterButton");
        Assert.Contains("NoGroupsText", Run("click Canvas_CommonDialog/Panel_Common/button0", "show GroupLicenseCanvas"));
        Assert.Empty(Directory.GetFiles(Path.Combine(App, "Groups")));

        // An unknown key is refused with an error dialog.
        Assert.Contains("入力されたシリアルコードは無効です。", Run("type InputLicenseKey/Input ABCD-1234", "click InputLicenseKey/Button", "show Canvas_CommonDialog"));
        // The first licence row's release button opens the confirm modal. Confirming reports that
        // the key is already released.
        Run("click Canvas_CommonDialog/Panel_Common/button0", "click LicenseTable/Records/LicenseRecord1/LicenseKey/ReleaseButton");
        Assert.Contains("すでに解除済のシリアルコードです。", Run("click GroupLicenseCanvas/ConfirmModal/EnterButton", "show Canvas_CommonDialog"));
        // After the dialog closes, the app ends on WelcomeScene, and the Licenses folder still
        // holds its one file.
        Run("click Canvas_CommonDialog/Panel_Common/button0", "wait 1");
        Assert.Equal("WelcomeScene", Scene());
        Assert.Single(Directory.GetFiles(Path.Combine(App, "Licenses")));
    }

    [Fact]
    public void J32_TheStaticPagesOpenAndClose()
    {
        Serve();
        Boot();
        Settings("hanako@example.com", "hanako-pass1");
        // Each tuple pairs a settings button with the page it opens and a text expected on that
        // page. CloseButton is used where only the page's presence is checked, and the three
        // canvasAppTerms buttons are told apart by their titles.
        foreach (var (button, page, text) in new[] { ("Button3", "canvasLicense", "CloseButton"), ("Button4", "canvasAppTerms", "アプリ利用規約"),
            ("Button5", "canvasAppTerms", "コンテンツ利用規約"), ("Button6", "canvasVersion", "Version 4.0.1"), ("Button7", "canvasCompany", "CloseButton"),
            ("Button9", "canvasAppTerms", "プライバシーポリシー"), ("Button11", "canvasNotice", "CloseButton") })
        {
            // The click and the show run in one Run call, so the page is checked straight after it
            // opens.
            Assert.Contains(text, Run("click CanvasSetting/" + button, "show " + page));
            // Each page must be inactive after its close, so the next button is clicked from the
            // settings list.
            Assert.Contains("no active object " + page, Run("click " + page + "/CloseButton", "wait 1", "show " + page));
        }
    }

    [Fact]
    public void J33_LogoutGoesBackToLoginWithTheTokenGone()
    {
        Serve();
        Boot();
        Settings("taro@example.com", "taro-pass1");
        // The token is in PlayerPrefs after sign-in. Signing out empties the id field, moves to
        // LoginScene2 and deletes the key.
        Assert.True(PlayerPrefs.HasKey("token"));
        Assert.Contains("inputFieldId: input \"\"", Run("click CanvasSetting/Button8", "show"));
        Assert.Equal("LoginScene2", Scene());
        Assert.False(PlayerPrefs.HasKey("token"));
        // With no token, a new Boot stays on LoginScene2.
        Boot();
        Assert.Equal("LoginScene2", Scene());
    }

    [Fact]
    public void J34_DeleteAccountIsRefusedForAGroupMemberAndDoneForTheOther()
    {
        Serve();
        Boot();
        Settings("taro@example.com", "taro-pass1");
        // For this account Button13 is shown off, and clicking it opens no delete modal.
        Assert.Contains("Button13: button (off)", Run("click CanvasSetting/Button13", "show CanvasSetting"));
        Assert.DoesNotContain("AccountDeleteModal", Run("show CanvasSetting"));
        // Signs out so the second account can sign in.
        Run("click CanvasSetting/Button8");

        Settings("hanako@example.com", "hanako-pass1");
        // Here Button13 opens AccountDeleteModal. Confirming leaves the app on LoginScene2 with
        // this account's sign-in refused, while the other account still reaches WelcomeScene.
        Assert.Contains("EnterButton", Run("click CanvasSetting/Button13", "show CanvasSetting/AccountDeleteModal"));
        Run("click CanvasSetting/AccountDeleteModal/EnterButton", "wait 1");
        Assert.Equal("LoginScene2", Scene());
        Assert.Contains("ログインに失敗しました", LogIn("hanako@example.com", "hanako-pass1"));
        Run("click Canvas_CommonDialog/Panel_Common/button0");
        LogIn("taro@example.com", "taro-pass1");
        Assert.Equal("WelcomeScene", Scene());
    }

    [Fact]
    public void J36_MapMasterShowsStampsTheGridLockedChaptersAndOpensAProblem()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        // Earlier study of the map master: problems 1-3 solved, 4 tried (as StudyScene would have sent them).
        using (var http = new HttpClient())
        {
            // The stored token is JSON, and its access_token goes out as a Bearer header.
            http.DefaultRequestHeaders.Add("Authorization", "Bearer " + JsonUtility.FromJson<AccessToken>(PlayerPrefs.GetString("token")).access_token);
            // Posts four answers, term_id 1 to 4. For i = 4 the data is term_id "4" and bundle
            // "qb-map-04" with solved 0; the first three send solved 1. Each reply must contain
            // "code":1.
            for (int i = 1; i <= 4; i++)
                Assert.Contains("\"code\":1", http.PostAsync(server.Url + "answers", new StringContent("{\"workbook_id\":\"" + MapMaster + "\",\"block_id\":\"1\","
                    + "\"chapter_id\":\"1\",\"section_id\":\"0\",\"term_id\":\"" + i + "\",\"question_bundle_id\":\"qb-map-0" + i + "\",\"file_name\":\"a" + i
                    + "\",\"created_at\":\"2024-05-0" + i + "T10:00:00+09:00\",\"answer_time\":\"60\",\"data\":[{\"question_id\":\"q-map-0" + i + "\","
                    + "\"question_version\":1,\"evaluation_axes_points\":[{\"quota\":1,\"solved\":" + (i < 4 ? 1 : 0) + "}]}]}", Encoding.UTF8, "application/json"))
                    .Result.Content.ReadAsStringAsync().Result);
        }
        // The shelf shows no expired licence, so the try begins behind it: what the shelf's button does for this workbook.
        string screen = Run("call WorkbooksManager WorkbooksManager.set_CurrentWorkBookId " + MapMaster,
            "call WorkbooksManager WorkbooksManager.InitializeAndDisplayMapMaster", "show MapMasterCanvas").Replace("\r", "");
        // Square2 carries a stamp with 3 and Square3 has none. Removing "\r" above keeps the
        // newline patterns valid.
        Assert.Contains("Square2: button\n          Stamp\n            Text (TMP): \"3\"", screen);
        Assert.DoesNotContain("Square3: button\n          Stamp", screen);
        // The button labelled 4 is active, while one labelled 7 is shown off.
        Assert.Contains("ProblemButton0: button\n                  Text (TMP): \"4\"", screen);
        Assert.Contains("ProblemButton0: button (off)\n                  Text (TMP): \"7\"", screen);
        Assert.Contains("あと<b>12</b>", screen);
        // Opening the map master records map-master as PREV_LIST_DISPLAY.
        Assert.Equal("map-master", PlayerPrefs.GetString("PREV_LIST_DISPLAY"));
        // Its tab loop (each tab closes it) finds the portal design's tabs hidden: no dead buttons on the strip.
        string tabs = Run("show \"Base Canvas/Tab Labels\"");
        Assert.DoesNotContain("Logout Tab", tabs);
        Assert.DoesNotContain("MarginPanel", tabs);
        // The introduction pop-up: お話 opens on the stories' frame (their contents), 次へ turns the story and how-to-play pages.
        const string Intro = "MapMasterIntroductionPopupCanvas(Clone)/PopupPanel/";
        // The stories tab shows the table of contents; each nextButton click advances the page
        // counter (1／14, then 2／14).
        Assert.Contains("To1: button", Run("click " + Intro + "storiesTab", "show " + Intro + "TableOfContents"));
        Assert.Contains("\"1／14\"", Run("click " + Intro + "nextButton", "show " + Intro + "PageNumber"));
        Assert.Contains("\"2／14\"", Run("click " + Intro + "nextButton", "show " + Intro + "PageNumber"));
        // The how-to-play tab has its own counter: one next reaches 2／2.
        Assert.Contains("\"2／2\"", Run("click " + Intro + "howToPlayTab", "click " + Intro + "nextButton", "show " + Intro + "PageNumber"));

        // Clicking the first problem button of chapter 1, the one labelled 4 above, opens its
        // detail canvas.
        screen = Run("click MapMasterCanvas/BackgroundPanel/ProblemPanel/BlockPanel/Viewport/Content/ChapterPanel1/ProblemGrid/ProblemButton0", "show DetailCanvas");
        Assert.Contains("マップ問題 4", screen);
        Assert.Contains("\"いちらんへ\"", screen);
    }

    // A request of the map master's chain that finds no server takes the waiting overlay away.
    [Fact]
    public void J36_AFailedRequestTakesTheWaitingOverlayAway()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        // The address has no listener, so the map master's requests fail.
        Api.api_server = "http://127.0.0.1:9/";   // nothing listens there
        // The finally block calls SwitchToApiServer even if Run throws.
        try
        {
            Run("call WorkbooksManager WorkbooksManager.set_CurrentWorkBookId " + MapMaster,
                "call WorkbooksManager WorkbooksManager.InitializeAndDisplayMapMaster", "wait 1");
        }
        finally { Api.SwitchToApiServer(); }
        // A sortingOrder below zero is what this test reads as the waiting overlay being taken
        // away.
        Assert.True(GameObject.Find("MapMasterWaitingCanvas").GetComponent<Canvas>().sortingOrder < 0);
    }

    /// <summary>
    /// Workbook id used both in the posted answers and as CurrentWorkBookId for the two map master
    /// tests.
    /// </summary>
    const string MapMaster = "f4d7bd3c-6826-4872-8393-8fc41b85f855";
}
