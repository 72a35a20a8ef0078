/*
 * Drives a modal dialog. Each of the three setup methods writes the message and button labels,
 * stores up to two callbacks and records whether button 1 closes the panel. It then arms a fade-in
 * that FixedUpdate plays in two phases: first the panel image's alpha, then the horizontal scale
 * of the background image. The press handlers hide the panel, if allowed, before invoking the
 * stored callback. The two fixed setups either reload the login scene or open the version-up URL.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{

public class CommonDialog : MonoBehaviour {
        public GameObject canvas;
        public Text textMessage;
        public Text textButton0;
        public Text textButton1;
        public Text textButton2;
        public GameObject button0;
        public GameObject button1;
        public GameObject button2;
        public delegate void DialogCallback();
        public GameObject panel;
        public GameObject imageBg;
        private float alpha;
        private float width;
        private bool enableClose;
        private DialogCallback callback1;
        private DialogCallback callback2;

        public void initialize(string message, string button1text, DialogCallback cb1 = null, string button2text = null, DialogCallback cb2 = null, bool enableClose=true, TextAnchor messageAlignment = TextAnchor.MiddleCenter) {

            this.textMessage.alignment = messageAlignment;
            this.textMessage.text = message;

            // One label fills both button0 and button1, because the one-button layout shows
            // button0 and the two-button layout shows button1 and button2. A null label leaves the
            // text already set on those objects.
            if(button1text != null){
                this.textButton0.text = button1text;
                this.textButton1.text = button1text;
            }

            this.callback1 = cb1;
            this.callback2 = cb2;

            // The two-button layout appears if either the second callback or the second label is
            // given. A label with no callback therefore gives a button that only closes.
            if(cb2 == null && button2text == null){
                button0.SetActive(true);
                button1.SetActive(false);
                button2.SetActive(false);
            }else{
                button0.SetActive(false);
                button1.SetActive(true);
                button2.SetActive(true);
                if(button2text != null){
                    this.textButton2.text = button2text;
                }
            }

            this.panel.SetActive(true);
            this.imageBg.SetActive(false);

            Image image = (Image)panel.GetComponent <Image>();
            Color c = image.color;
            c.a = 0f;
            image.color = c;
            // A small nonzero alpha is what arms the fade, since FixedUpdate only fades while
            // alpha is strictly between 0 and 0.5. Width 0 keeps the scale phase idle until the
            // fade ends.
            this.alpha = 0.01f;

            this.width = 0f;

            this.enableClose = enableClose;

        }

        //メンテナンス用もろもろ
        public void maintenance(string message , string button1text) {

            this.button0.SetActive(true);
            this.button1.SetActive(false);
            this.button2.SetActive(false);

            this.textMessage.text = message;

            this.textButton0.text = button1text;

            this.callback1 = this.Reboot;
            this.callback2 = null;

            this.panel.SetActive(true);
            this.imageBg.SetActive(false);

            Image image = (Image)panel.GetComponent<Image>();
            Color c = image.color;
            c.a = 0f;
            image.color = c;
            this.alpha = 0.01f;

            this.width = 0f;

            this.enableClose = true;

        }

        //強制バージョンアップYes/No用もろもろ
        public void forceVersionUp(string message , string button1text) {

            this.button0.SetActive(true);
            this.button1.SetActive(false);
            this.button2.SetActive(false);

            this.textMessage.text = message;

            this.textButton0.text = button1text;

            // enableClose is false below, so pressing the button opens the link but leaves the
            // dialog up, and the user cannot dismiss it.
            this.callback1 = this.OpenVersionUpLink;
            this.callback2 = null;

            this.panel.SetActive(true);
            this.imageBg.SetActive(false);

            Image image = (Image)panel.GetComponent <Image>();
            Color c = image.color;
            c.a = 0f;
            image.color = c;
            this.alpha = 0.01f;

            this.width = 0f;

            this.enableClose = false;

        }

        public void Reboot () {
            UnityEngine.SceneManagement.SceneManager.LoadScene("LoginScene2");
        }

        public void OpenVersionUpLink () {
            OpenLink(Setting.VERSION_UP_URL);
        }

        public void pressButton1() {

            if(this.enableClose){
                this.panel.SetActive(false);
            }

            if(this.callback1 != null){
                this.callback1.Invoke();
            }

        }

        public void pressButton2() {

            // Unlike button 1, this always closes. As there, the panel is hidden before the
            // callback runs, so a callback that opens this dialog again keeps it shown.
            this.panel.SetActive(false);
            if(this.callback2 != null){
                this.callback2.Invoke();
            }

        }


        // ■  初期化処理
        void Start () {

        }

        // ■  更新処理
        void FixedUpdate () {
            //フェードイン
            if(this.alpha > 0 && this.alpha < 0.5f){
                // Five steps take alpha from 0.01 through 0.11, 0.21, 0.31 and 0.41 to 0.51. The
                // step that passes 0.5 starts the background at x scale 0.01 and shows it.
                this.alpha += 0.1f;
                Image image = (Image)this.panel.GetComponent <Image>();
                Color c = image.color;
                c.a = this.alpha;
                image.color = c;

                if(this.alpha >= 0.5f){
                    this.width = 0.01f;
                    Vector3 scale = this.imageBg.transform.localScale;
                    scale.x = this.width;
                    this.imageBg.transform.localScale = scale;
                    this.imageBg.SetActive(true);
                }
            }else if(this.width > 0 && this.width < 1f){
                // Width then grows to 0.21, 0.41, 0.61, 0.81 and 1.01, and stops once it reaches
                // 1, leaving the background at just over full scale.
                this.width += 0.2f;
                Vector3 scale = this.imageBg.transform.localScale;
                scale.x = this.width;
                this.imageBg.transform.localScale = scale;
            }
        }


        public void OpenLink(string url) {
            Application.OpenURL(url);
        }

        void OnDestroy()
        {
            // Clearing the callbacks drops the references to the objects whose methods they point
            // at.
            this.callback1 = null;
            this.callback2 = null;
        }
    }
}
