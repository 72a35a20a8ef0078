/*
 * Sign-in and account flows are driven through scripted commands (Serve, Boot, LogIn, Run) against
 * a server started in-process, and each outcome is checked by scene name, on-screen text,
 * PlayerPrefs, files under App, or the server's state.json under dir. Every test calls Serve
 * before Boot, and Boot is called again wherever a restart of the app is simulated. J13 alone
 * stops the server mid-test through Stop, which steps frames while the server shuts down on
 * another thread. Dispose resets the static fields the flows leave behind, stops any server still
 * running, and only then hands over to the base class.
 */
using System;
using System.IO;
using Jaltalia;
using UnityEngine;
using Xunit;

// The sign-in and account jobs (J03-J11, J13) on the host's path, with the server replacement in-process.
public class SigninJobsTests : HostJob
{
    [Fact]
    public void J03_ProvisionalAccountResendsTheMailAndAnExpiredOneGoesBackToLogin()
    {
        Serve();
        Boot();
        LogIn("kari@example.com", "kari-pass1");
        Assert.Equal("KariScene", Scene());
        Assert.Contains("本登録手続きメールを再送しました", Run("click canvasKari/buttonMail", "show"));
        // The server writes outgoing mail to state.json, so the resend is proven by the
        // provisional address appearing there.
        Assert.Contains("kari@example.com", File.ReadAllText(Path.Combine(dir, "state", "state.json")));
        Run("click Canvas_CommonDialog/Panel_Common/button0", "click canvasKari/buttonLogin");
        Assert.Equal("LoginScene2", Scene());

        Kari.email = null; // the app started again: the login's e-mail is gone
        // Without the remembered e-mail, the resend button cannot resend and instead raises the
        // session-expired dialog, whose button returns to the login scene.
        Assert.Contains("ログインの有効期限が切れました", Run("scene KariScene", "click canvasKari/buttonMail", "show"));
        Run("click Canvas_CommonDialog/Panel_Common/button0");
        Assert.Equal("LoginScene2", Scene());
    }

    [Fact]
    public void J04_TrialLoginInstallsTheSampleWhoseExpiredLicenceKeepsTheShelfEmpty()
    {
        Serve();
        Boot();
        Run("click canvasTrialLogin/buttonTrialLogin");
        // Trial login installs the sample's list, evaluation axis, sheets and licence files under
        // App before the home screen opens.
        Assert.True(File.Exists(Path.Combine(App, "List", "01.json")));
        Assert.True(File.Exists(Path.Combine(App, "EvaluationAxes", "sample-01.json")));
        Assert.Contains("\"sheets\"", File.ReadAllText(Path.Combine(App, "Sheets", "sheets.json")));
        Assert.Contains("2024-03-31", File.ReadAllText(Path.Combine(App, "Licenses", "sample-01.json")));
        Assert.Equal("TRIAL_VERSION_4_0_1", PlayerPrefs.GetString("CurrentTRIALVersion"));
        Assert.Equal(1, PlayerPrefs.GetInt("sampleDownloadFlg"));
        Assert.Equal("WelcomeScene", Scene());
        string home = Run("show");
        // Although the sample is installed, the shelf shows the unavailable text, and the
        // learning-history popup must not appear.
        Assert.Contains("UnavailableText: \"現在、利用できる教材はありません。\"", home);
        Assert.DoesNotContain("CanvasLearningHistoryPopup", home);
        Assert.False(PlayerPrefs.HasKey("since")); // a message fetch sets it first
        // Button8 on the settings tab followed by a fresh Boot must land on a login screen whose
        // id field is empty.
        Run("click \"Base Canvas/Tab Labels/Preferences Tab\"", "click CanvasSetting/Button8");
        Boot();
        Assert.Contains("inputFieldId: input \"\"", Run("show canvasLogin"));
    }

    [Fact]
    public void J06_J07_TheSignInWebViewOpensTheFilledRegistrationWhichChecksTheFormAndRegisters()
    {
        Serve();
        Boot();
        // Opening WebViewScene goes straight on to RegistLinkScene, prefilled with the address and
        // name the server's sign-in returns.
        string form = Run("scene WebViewScene", "show");
        Assert.Equal("RegistLinkScene", Scene());
        Assert.Contains("textLoginId: \"shiro@example.com\"", form);
        Assert.Contains("inputField_Name: input \"鈴木 四郎\"", form);
        // A "type" command with no text empties the name field, so both the required-name error
        // and the kana-format error appear.
        string errors = Run("type canvasRegist/inputField_Name", "type canvasRegist/inputField_NameKana スズキ", "click canvasRegist/buttonRegist", "show");
        Assert.Contains("textRegistError4: \"※名前を入力してください。\"", errors);
        Assert.Contains("textRegistError6: \"※名前ふりがなは", errors);

        Run("type canvasRegist/inputField_Name 鈴木 四郎", "type canvasRegist/inputField_NameKana すずき しろう",
            "type canvasRegist/inputField_GroupId NOPE", "click canvasRegist/buttonRegist");
        // The unknown group ID is refused only at confirmation; the dialog must be closed and the
        // confirmation cancelled before the field can be corrected.
        Assert.Contains("入力されたグループIDが存在しません。", Run("click canvasRegistConfirm/buttonConfirmRegist", "show"));
        Run("click Canvas_CommonDialog/Panel_Common/button0", "click canvasRegistConfirm/buttonConfirmCancel",
            "type canvasRegist/inputField_GroupId SAKURA1", "click canvasRegist/buttonRegist", "click canvasRegistConfirm/buttonConfirmRegist");
        Assert.Contains("canvasSetGroupComplete", Run("show"));
        // A completed registration through this path marks the user as external in PlayerPrefs.
        Assert.Equal(1, PlayerPrefs.GetInt("external_user"));
        Assert.Contains("shiro@example.com", File.ReadAllText(Path.Combine(dir, "state", "state.json")));
        Run("click canvasSetGroupComplete/buttonComplete");
        Assert.Equal("WelcomeScene", Scene());

        // Signing in again leads to the registration again, which the server refuses for the registered address.
        Run("scene WebViewScene", "type canvasRegist/inputField_NameKana すずき しろう", "click canvasRegist/buttonRegist");
        Assert.Contains("すでに登録済のメールアドレスです。", Run("click canvasRegistConfirm/buttonConfirmRegist", "show"));
    }

    [Fact]
    public void J08_SignUpChecksTheFormShowsServerRefusalsAndJoinsAClass()
    {
        Serve();
        Boot();
        // An address without mail form, a short password and an empty second password each raise
        // their own error line.
        Run("click canvasLogin/buttonSignup", "type canvasRegist/inputField_LoginId bad-mail", "type canvasRegist/inputField_Password short");
        string errors = Run("click canvasRegist/buttonRegist", "show");
        Assert.Contains("textRegistError1: \"※アカウント名にはメールアドレスを入力してください。\"", errors);
        Assert.Contains("textRegistError2: \"※パスワードは８～２４文字", errors);
        Assert.Contains("textRegistError3: \"※パスワードが一致しません。\"", errors);

        Run("type canvasRegist/inputField_LoginId taro@example.com", "type canvasRegist/inputField_Password jiro-pass1",
            "type canvasRegist/inputField_Password2 jiro-pass1", "type canvasRegist/inputField_Name 次郎",
            "type canvasRegist/inputField_NameKana じろう", "click canvasRegist/buttonRegist");
        // An address the server already holds is refused at confirmation, not when the form is
        // checked.
        Assert.Contains("すでに登録済のメールアドレスです。", Run("click canvasRegistConfirm/buttonConfirm", "show"));
        Run("click Canvas_CommonDialog/Panel_Common/button0", "click canvasRegistConfirm/buttonModify",
            "type canvasRegist/inputField_LoginId jiro@example.com", "type canvasRegist/inputField_GroupId NOPE", "click canvasRegist/buttonRegist");
        Assert.Contains("入力されたグループIDが存在しません。", Run("click canvasRegistConfirm/buttonConfirm", "show"));

        Run("click Canvas_CommonDialog/Panel_Common/button0", "click canvasRegistConfirm/buttonModify",
            "type canvasRegist/inputField_GroupId SAKURA1", "click canvasRegist/buttonRegist", "click canvasRegistConfirm/buttonConfirm");
        // A successful sign-up leaves the account provisional, so the app moves to KariScene and
        // the server records a mail sent to the new address.
        Assert.Equal("KariScene", Scene());
        string state = File.ReadAllText(Path.Combine(dir, "state", "state.json"));
        Assert.Contains("\"to\":\"jiro@example.com\"", state);
    }

    [Fact]
    public void J11_ForgotPasswordOpensTheServersPage()
    {
        Serve();
        Boot();
        // Clearing the list first lets the assertion require exactly one opened URL, the server's
        // base URL plus the forgot-password path.
        Application.OpenedUrls.Clear();
        Run("click canvasLogin/buttonForgot");
        Assert.Equal(new[] { server.Url + "password/forgot" }, Application.OpenedUrls);
    }

    [Fact]
    public void J13_UnsentAnswersMessagesAndSheetsGoOutAtTheNextLoginAndStayWhileTheServerIsDown()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        // What the study screens left unsent (J47, J50, J36).
        string answer = Path.Combine(App, "AnswerUnsent", "a1.json"), message = Path.Combine(App, "MessageUnsent", "m1.json"),
            sheets = Path.Combine(App, "Sheets", "unsendsheets.json");
        // Each file stands in for what a study screen would leave unsent, with one answer, one
        // message and one sheet input.
        File.WriteAllText(answer, "{\"question_bundle_id\":\"qb-0001\",\"file_name\":\"unsent-1\",\"data\":[{\"question_id\":\"q-a1\"}]}");
        File.WriteAllText(message, "{\"messages\":[{\"question_id\":\"q-a1\",\"message_type\":2,\"body\":\"解答: 未送信\",\"is_original_question\":false}]}");
        File.WriteAllText(sheets, "{\"sheets\":[{\"id\":\"sh-1\",\"student_input\":{\"outlook_student_inputs\":[\"未送信の見通し\"]}}]}");

        // The URL is kept before Stop, because Stop clears server.
        string url = server.Url;
        Stop();
        // Booting against the stopped server's URL must leave all three files in place, since
        // nothing could be sent.
        Host.Program.Boot(url, App);
        Assert.True(File.Exists(answer) && File.Exists(message) && File.Exists(sheets));

        // A new server and Boot send the pending items at login, delete the files, and the
        // server's state shows each item's text.
        Serve();
        Boot();
        Assert.Equal("WelcomeScene", Scene());
        Assert.False(File.Exists(answer) || File.Exists(message) || File.Exists(sheets));
        string state = File.ReadAllText(Path.Combine(dir, "state", "state.json"));
        Assert.Contains("unsent-1", state);
        Assert.Contains("解答: 未送信", state);
        Assert.Contains("未送信の見通し", state);
    }

    [Fact]
    public void J05_ThePortalsCookieSignsInAndLogoutRedirectsToThePortal()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1"); // the portal's session, on the same backend
        var token = JsonUtility.FromJson<AccessToken>(PlayerPrefs.GetString("token"));
        // Removing the stored token makes the next Boot start signed out, so the sign-in below can
        // only come from the typed token.
        PlayerPrefs.DeleteKey("token");
        Boot();
        Setting.DEVELOPMENT_DSIGHN = "QUADEVO_LOWER"; // the portal's design (its page URL also names the portal's API host)
        // The token, uuid and percent-encoded expiry are typed into the test scene and submitted;
        // the app must reach WelcomeScene under the user's name and store the same token.
        string screen = Run("scene DrametiaTestScene", "type TokenInput " + token.access_token, "type UuidInput " + token.uuid,
            "type ExpiredAtInput " + Uri.EscapeDataString(token.expired_at), "click MoveLoginButton", "show");
        Assert.Equal("WelcomeScene", Scene());
        Assert.Contains("UserName: \"山田 太郎\"", screen);
        Assert.Equal(token.access_token, JsonUtility.FromJson<AccessToken>(PlayerPrefs.GetString("token")).access_token);

        Application.OpenedUrls.Clear();
        Run("click \"Base Canvas/Tab Labels/DrillPlanet Tab\"", "click \"Base Canvas/Tab Labels/Logout Tab\"");
        // The order matters: the first tab's page opens first, then the logout page carrying the
        // access token, and the stored token is removed.
        Assert.Equal(new[] { "https://drill.partner-portal.example/?req=cbt",
            "https://student.partner-portal.example/logout/index.html?token=" + token.access_token }, Application.OpenedUrls);
        Assert.False(PlayerPrefs.HasKey("token"));
    }

    [Fact]
    public void J09_ThePagesUrlSwitchesTheDesignOfAPreview()
    {
        Serve();
        // Booting with this page URL sets the design from its query, which the assertions after
        // the preview read back.
        Boot("http://127.0.0.1/index.html?d=n_m");
        // What the preview page hands the app: one question of 英語ワーク.
        string preview = @"{""workbook_id"":""5d7e2a10-0002-4c8e-9a61-3f0b6c1d2e02"",""term_id"":""t1"",""question_bundle_id"":""qb-0101"",""questions"":[{""id"":""q-w1"",""type"":""A"",""version"":1,""title"":""Fruit"",""description"":{""text"":""「りんご」を英語で書きましょう。"",""is_latex"":false},""explanation"":{""text"":""解説: Fruit"",""is_latex"":false},""explanation_image"":"""",""image"":"""",""audio"":"""",""footer_images"":[],""message"":{""title"":"""",""content"":"""",""is_latex"":false},""evaluation_axis"":[1],""external_link"":"""",""answer_fields"":[{""type"":""A"",""judge_type"":""auto"",""title"":"""",""suffix"":"""",""answers"":[{""prefix"":"""",""texts"":[{""value"":""apple""},{""value"":""Apple""}]}],""display_answer"":""apple"",""answer_column_count"":1,""answer_patterns"":[],""max_choice_count"":0,""max_char_count"":0,""answer"":"""",""is_latex"":false,""text"":"""",""answer_count"":0,""image"":"""",""colors"":[],""panels"":[],""areas"":[],""upper"":[],""lower"":[],""selectable_type"":"""",""character_recognition_type"":""english""}]}]}";
        // The "call" command invokes the preview success handler directly with the JSON, as if the
        // preview page had delivered it.
        string screen = Run("scene PreviewScene", "call PreviewLoadSceneData PreviewLoadSceneData.OnPreviewSuccess " + preview, "show");
        Assert.Equal("StudyScene", Scene());
        Assert.Contains("「りんご」を英語で書きましょう。", screen);
        Assert.Equal("MITABEX_MAP_MASTER", Setting.DEVELOPMENT_DSIGHN);
        Assert.IsType<SentenceController.MapMasterSentence>(SentenceController.sentence);
        // The API base must remain the test server's URL, even though the design has changed.
        Assert.Equal(server.Url, Setting.API_URL_BASE);
    }

    [Fact]
    public void J10_ALinkToATermOpensItsDetailPage()
    {
        Serve();
        // A deep link boots the app; after login the app must show the linked term's detail rather
        // than staying on the plain home screen.
        Boot("jaltalia://open?workbook_id=5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01&block_id=b1&chapter_id=c1&section_id=s2&term_id=t2");
        string screen = LogIn("taro@example.com", "taro-pass1");
        Assert.Equal("WelcomeScene", Scene());
        Assert.Contains("しるし・タップ・線", screen);
    }

    // The server stopped off the frame loop's thread, the frames running meanwhile (the stop awaits requests whose
    // continuations run in frames).
    void Stop()
    {
        // Dispose runs on a pool thread while this loop advances engine frames until it finishes.
        var stop = System.Threading.Tasks.Task.Run(server.Dispose);
        while (!stop.IsCompleted) EngineRuntime.Step();
        // Clearing the field lets Dispose tell a server already stopped by J13 from one still
        // running.
        server = null;
    }

    // What the jobs leave in the app's statics, gone when the app starts again.
    public override void Dispose()
    {
        // Each reset here returns a static to the value it holds on a fresh start, so state from
        // one test cannot carry into the next.
        Kari.email = null;
        RegistLink.uid_tmp = RegistLink.platform_tmp = RegistLink.email_tmp = RegistLink.name_tmp = "";
        Firebase.token = Firebase.webViewDecoded = null;
        Login.textLinkProcessCount = 0;
        Login.isExistTextLinkQuestion = false;
        Login.IS_DRAMETIA_AUTH = false;
        Login.drametiaAuthProcessCount = 0;
        Login.drametiaToken = Login.drametiaUuid = Login.drametiaExpiredAt = null;
        Setting.DEVELOPMENT_DSIGHN = "MITABEX_ORIGINAL";
        // J09 boots with its own page URL, so the default URL is restored here.
        Application.absoluteURL = "http://127.0.0.1/index.html";
        if (server != null) Stop();
        // The base cleanup runs last, after any server still running has been stopped.
        base.Dispose();
    }
}
