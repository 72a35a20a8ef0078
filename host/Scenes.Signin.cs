// The sign-in side scenes' roots and Inspector wiring: KariScene, RegistScene, RegistLinkScene and the sign-in web view.
using Jaltalia;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void KariScene_Signin()
        {
            var kari = GameObject.Find("Kari").GetComponent<Kari>();
            var canvas = Root("canvasKari");
            kari.buttonMail = Button(canvas, "buttonMail", kari.PressMail);
            Button(canvas, "buttonLogin", kari.PressLogin);
        }

        static void RegistScene_Signin()
        {
            var r = GameObject.Find("Regist").GetComponent<Jaltalia.Regist.Regist>();
            Fill(r, "canvasRegist", true, "inputField_LoginId", "inputField_Password", "inputField_Password2",
                "inputField_Name", "inputField_NameKana", "inputField_GroupId", "textRegistError1", "textRegistError2",
                "textRegistError3", "textRegistError4", "textRegistError5", "textRegistError6", "buttonReturn", "buttonRegist");
            Wire(r.buttonRegist, r.PressRegistButton);
            Wire(r.buttonReturn, r.ReturnToLogin);
            Fill(r, "canvasRegistConfirm", false, "textRegistConfirm1", "textRegistConfirm2",
                "textRegistConfirm5", "textRegistConfirm6", "textRegistConfirm7");
            Button(r.canvasRegistConfirm, "buttonConfirm", r.PressRegistConfirmButton);
            Button(r.canvasRegistConfirm, "buttonModify", r.PressRegistModifyButton);
            foreach (var name in new[] { "canvasSetGroup", "canvasSetGroupConfirm", "canvasSetGroupComplete" })
                Fill(r, name, false);
        }

        static void RegistLinkScene_Signin()
        {
            var r = GameObject.Find("RegistLink").GetComponent<RegistLink>();
            Fill(r, "canvasRegist", true, "textLoginId", "inputField_Name", "inputField_NameKana", "inputField_GroupId",
                "textCaution", "textGroupId", "textUserGroupId", "textRegistError1", "textRegistError4", "textRegistError5",
                "textRegistError6", "buttonRegist", "buttonBack");
            Wire(r.buttonRegist, r.PressRegistButton);
            Wire(r.buttonBack, r.PressBackButton);
            Fill(r, "canvasRegistConfirm", false, "textRegistConfirm1", "textRegistConfirm3",
                "textRegistConfirm5", "textRegistConfirm6", "buttonConfirmRegist", "buttonConfirmCancel");
            Wire(r.buttonConfirmRegist, r.PressRegistConfirmButton);
            Wire(r.buttonConfirmCancel, r.PressRegistModifyButton);
            Fill(r, "canvasSetGroupComplete", false, "textName", "textUserName");
            Button(r.canvasSetGroupComplete, "buttonComplete", r.PressSetGroupCompleteButton);
            Fill(r, "canvasWait", false);
        }

        // The Apple sign-in web view (a scene the code doesn't name).
        static void WebViewScene_Signin()
        {
            var w = Root("WebView").AddComponent<WebView>();
            w.canvasError = Dialog();
            var bar = Root("canvasWebView");
            w.goButton = Child<Button>(bar, "goButton");
            w.backButton = Child<Button>(bar, "backButton");
            w.reloadButton = Child<Button>(bar, "reloadButton");
        }

        // The portal sign-in's test screen (a dev scene the code doesn't name): its inputs and button are blanks named after its fields.
        static void DrametiaTestScene_Signin()
        {
            Root("DrametiaTestCanvas").AddComponent<DrametiaTestCanvas>();
        }

        // The page that previews a question (a web build's start, the code doesn't name it): the page hands it the question.
        static void PreviewScene_Signin()
        {
            Root("PreviewLoadSceneData", typeof(PreviewLoadSceneData));
        }

        // A canvas root named as comp's field canvas (set in it, active or not) with the named fields of comp as its children.
        static GameObject Fill(Component comp, string canvas, bool active, params string[] fields)
        {
            var root = Root(canvas);
            comp.GetType().GetField(canvas).SetValue(comp, root);
            foreach (var name in fields)
            {
                var f = comp.GetType().GetField(name);
                var go = Child(root, name);
                f.SetValue(comp, f.FieldType == typeof(GameObject) ? go : (object)go.GetComponent(f.FieldType));
            }
            root.SetActive(active);
            return root;
        }

        // A button object whose onClick the Inspector wires to handler (with the ButtonState the keyboard code reads).
        static void Wire(GameObject button, UnityEngine.Events.UnityAction handler)
        {
            button.AddComponent<ButtonState>();
            OnClick(button, handler);
        }
    }
}
