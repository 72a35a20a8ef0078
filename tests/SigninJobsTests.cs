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
        Assert.Contains("kari@example.com", File.ReadAllText(Path.Combine(dir, "state", "state.json")));
        Run("click Canvas_CommonDialog/panel/button0", "click canvasKari/buttonLogin");
        Assert.Equal("LoginScene2", Scene());

        Kari.email = null; // the app started again: the login's e-mail is gone
        Assert.Contains("ログインの有効期限が切れました", Run("scene KariScene", "click canvasKari/buttonMail", "show"));
        Run("click Canvas_CommonDialog/panel/button0");
        Assert.Equal("LoginScene2", Scene());
    }

    [Fact]
    public void J04_TrialLoginInstallsTheSampleWhoseExpiredLicenceKeepsTheShelfEmpty()
    {
        Serve();
        Boot();
        Run("call Login Login.loadSample");
        Assert.True(File.Exists(Path.Combine(App, "List", "01.json")));
        Assert.True(File.Exists(Path.Combine(App, "EvaluationAxes", "sample-01.json")));
        Assert.Contains("\"sheets\"", File.ReadAllText(Path.Combine(App, "Sheets", "sheets.json")));
        Assert.Contains("2024-03-31", File.ReadAllText(Path.Combine(App, "Licenses", "sample-01.json")));
        Assert.Equal("TRIAL_VERSION_4_0_1", PlayerPrefs.GetString("CurrentTRIALVersion"));
        Assert.Contains("UnavailableText: \"現在、利用できる教材はありません。\"", Run("scene WelcomeScene", "show"));
    }

    [Fact]
    public void J07_ExternalUserRegistersAfterTheFormsChecksAndServerRefusalsShowDialogs()
    {
        Serve();
        Boot();
        // What the outside sign-in (not rebuilt) hands the registration screen.
        RegistLink.uid_tmp = "apple-0001";
        RegistLink.platform_tmp = "apple";
        RegistLink.email_tmp = "taro@example.com";
        Firebase.token = "id-token-0001";
        Assert.Contains("textLoginId: \"taro@example.com\"", Run("scene RegistLinkScene", "show"));
        string errors = Run("type canvasRegist/inputField_NameKana シロウ", "click canvasRegist/buttonRegist", "show");
        Assert.Contains("textRegistError4: \"※名前を入力してください。\"", errors);
        Assert.Contains("textRegistError6: \"※名前ふりがなは", errors);

        Run("type canvasRegist/inputField_Name 四郎", "type canvasRegist/inputField_NameKana しろう", "click canvasRegist/buttonRegist");
        Assert.Contains("すでに登録済のメールアドレスです。", Run("click canvasRegistConfirm/buttonConfirmRegist", "show"));
        RegistLink.email_tmp = "shiro@example.com";
        Run("click Canvas_CommonDialog/panel/button0", "scene RegistLinkScene", "type canvasRegist/inputField_Name 四郎",
            "type canvasRegist/inputField_NameKana しろう", "type canvasRegist/inputField_GroupId NOPE", "click canvasRegist/buttonRegist");
        Assert.Contains("入力されたグループIDが存在しません。", Run("click canvasRegistConfirm/buttonConfirmRegist", "show"));

        Run("click Canvas_CommonDialog/panel/button0", "click canvasRegistConfirm/buttonConfirmCancel",
            "type canvasRegist/inputField_GroupId SAKURA1", "click canvasRegist/buttonRegist", "click canvasRegistConfirm/buttonConfirmRegist");
        Assert.Contains("canvasSetGroupComplete", Run("show"));
        Assert.Equal(1, PlayerPrefs.GetInt("external_user"));
        Assert.Contains("shiro@example.com", File.ReadAllText(Path.Combine(dir, "state", "state.json")));
        Run("click canvasSetGroupComplete/buttonComplete");
        Assert.Equal("WelcomeScene", Scene());
    }

    [Fact]
    public void J08_SignUpChecksTheFormShowsServerRefusalsAndJoinsAClass()
    {
        Serve();
        Boot();
        Run("click canvasLogin/buttonSignup", "type canvasRegist/inputField_LoginId bad-mail", "type canvasRegist/inputField_Password short");
        string errors = Run("click canvasRegist/buttonRegist", "show");
        Assert.Contains("textRegistError1: \"※アカウント名にはメールアドレスを入力してください。\"", errors);
        Assert.Contains("textRegistError2: \"※パスワードは８～２４文字", errors);
        Assert.Contains("textRegistError3: \"※パスワードが一致しません。\"", errors);

        Run("type canvasRegist/inputField_LoginId taro@example.com", "type canvasRegist/inputField_Password jiro-pass1",
            "type canvasRegist/inputField_Password2 jiro-pass1", "type canvasRegist/inputField_Name 次郎",
            "type canvasRegist/inputField_NameKana じろう", "click canvasRegist/buttonRegist");
        Assert.Contains("すでに登録済のメールアドレスです。", Run("click canvasRegistConfirm/buttonConfirm", "show"));
        Run("click Canvas_CommonDialog/panel/button0", "click canvasRegistConfirm/buttonModify",
            "type canvasRegist/inputField_LoginId jiro@example.com", "type canvasRegist/inputField_GroupId NOPE", "click canvasRegist/buttonRegist");
        Assert.Contains("入力されたグループIDが存在しません。", Run("click canvasRegistConfirm/buttonConfirm", "show"));

        Run("click Canvas_CommonDialog/panel/button0", "click canvasRegistConfirm/buttonModify",
            "type canvasRegist/inputField_GroupId SAKURA1", "click canvasRegist/buttonRegist", "click canvasRegistConfirm/buttonConfirm");
        Assert.Equal("KariScene", Scene());
        string state = File.ReadAllText(Path.Combine(dir, "state", "state.json"));
        Assert.Contains("\"to\": \"jiro@example.com\"", state);
    }

    [Fact]
    public void J11_ForgotPasswordOpensTheServersPage()
    {
        Serve();
        Boot();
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
        File.WriteAllText(answer, "{\"question_bundle_id\":\"qb-0001\",\"file_name\":\"unsent-1\",\"data\":[{\"question_id\":\"q-a1\"}]}");
        File.WriteAllText(message, "{\"messages\":[{\"question_id\":\"q-a1\",\"message_type\":2,\"body\":\"解答: 未送信\",\"is_original_question\":false}]}");
        File.WriteAllText(sheets, "{\"sheets\":[{\"id\":\"sh-1\",\"student_input\":{\"outlook_student_inputs\":[\"未送信の見通し\"]}}]}");

        server.Dispose();
        Boot();
        Assert.True(File.Exists(answer) && File.Exists(message) && File.Exists(sheets));

        Serve();
        Boot();
        Assert.Equal("WelcomeScene", Scene());
        Assert.False(File.Exists(answer) || File.Exists(message) || File.Exists(sheets));
        string state = File.ReadAllText(Path.Combine(dir, "state", "state.json"));
        Assert.Contains("unsent-1", state);
        Assert.Contains("解答: 未送信", state);
        Assert.Contains("未送信の見通し", state);
    }
}
