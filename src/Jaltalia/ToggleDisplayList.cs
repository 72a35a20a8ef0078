/*
 * Handles a row of sibling tab buttons numbered 1 to 4, each carrying this component. A press
 * switches the workbook, setting and announce canvases, then SetCanvasLabel writes the title and
 * calls ToggleFlg. ToggleFlg clears flg and marks selected on every sibling's component before
 * setting flg on the pressed one. Update treats selected as a repaint flag: on the next frame,
 * each marked button draws itself on or off once and clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{
    public class ToggleDisplayList : MonoBehaviour
    {
        /// <summary>
        /// Chooses the title in SetCanvasLabel; button 1 is also the one treated as chosen at
        /// start.
        /// </summary>
        public int buttonNumber;
        public bool flg;
        /// <summary>
        /// True means the button's look must be redrawn on the next Update.
        /// </summary>
        private bool selected = true;

        private void Start()
        {
            // Button 1 starts chosen with selected false, so Update leaves its scene look
            // unchanged, while buttons whose flg is false are painted off on their first frame.
            if (buttonNumber == 1)
            {
                flg = true;
                selected = false;
            }
        }

        private void Update()
        {
            // 表示オン
            if (flg && selected)
            {
                gameObject.GetComponent<Image>().color = new Color(255, 255, 255, 255);
                gameObject.transform.Find("Text").gameObject.GetComponent<Text>().color = new Color(0.34f, 0.37f, 0.44f, 255);
                gameObject.transform.Find("OnImage").gameObject.SetActive(true);
                gameObject.transform.Find("OffImage").gameObject.SetActive(false);
                // Cleared so the colors and images are set once per change rather than every
                // frame.
                selected = false;
            }
            // 表示オフ
            else if (!flg && selected)
            {
                gameObject.GetComponent<Image>().color = new Color(255, 255, 255, 0);
                gameObject.transform.Find("Text").gameObject.GetComponent<Text>().color = new Color(255, 255, 255, 255);
                gameObject.transform.Find("OnImage").gameObject.SetActive(false);
                gameObject.transform.Find("OffImage").gameObject.SetActive(true);
                selected = false;
            }
        }

        /// <summary>
        /// 「問題一覧」画面を表示
        /// </summary>
        public void Enable()
        {
            EnableWorkbooks();
            SetCanvasLabel();
        }

        /// <summary>
        /// 「問題一覧」画面を非表示
        /// </summary>
        public void Disable()
        {
            DisableWorkbooks();
            SetCanvasLabel();
        }

        public void PressList()
        {
            EnableWorkbooks();
            DisableSetting();
            DisableAnnounce();
            SetCanvasLabel();
        }

        public void PressMessage()
        {
            DisableWorkbooks();
            DisableSetting();
            DisableAnnounce();
            SetCanvasLabel();
        }

        public void PressAnnounce()
        {
            DisableWorkbooks();
            DisableSetting();
            EnableAnnounce();
            SetCanvasLabel();
        }

        public void PressSetting()
        {
            DisableWorkbooks();
            EnableSetting();
            DisableAnnounce();
            SetCanvasLabel();
        }

        private void SetCanvasLabel()
        {
            Text titleText = GameObject.Find("TextCanvasTitle").GetComponent<Text>();
            // Values other than 1 to 4 change neither the title nor the toggle state.
            switch (buttonNumber)
            {
                case 1:
                    titleText.text = "問題一覧";
                    ToggleFlg();
                    break;
                case 2:
                    titleText.text = "メッセージ";
                    ToggleFlg();
                    break;
                case 3:
                    titleText.text = "お知らせ";
                    ToggleFlg();
                    break;
                case 4:
                    titleText.text = "設定";
                    ToggleFlg();
                    break;
            }
        }

        private void ToggleFlg()
        {
            // The array includes this component too, so it is marked for redraw and then switched
            // on; GetComponentsInChildren skips inactive objects by default.
            var children = gameObject.transform.parent.GetComponentsInChildren<ToggleDisplayList>();
            foreach (var tdlist in children)
            {
                tdlist.flg = false;
                tdlist.selected = true;
            }
            flg = true;
        }

        /// <summary>
        /// 「問題一覧」画面を表示
        /// </summary>
        private void EnableWorkbooks()
        {
            GameObject.Find("WorkbooksCanvas").GetComponent<Canvas>().enabled = true;
        }

        private void DisableWorkbooks()
        {
            GameObject.Find("WorkbooksCanvas").GetComponent<Canvas>().enabled = false;
            // DetailCanvas is hidden too, so no detail view stays over the other tabs.
            GameObject.Find("DetailCanvas").GetComponent<Canvas>().enabled = false;
        }

        private void EnableSetting()
        {
            GameObject.Find("CanvasSetting").GetComponent<Canvas>().enabled = true;
        }

        private void DisableSetting()
        {
            GameObject.Find("CanvasSetting").GetComponent<Canvas>().enabled = false;
        }

        private void EnableAnnounce()
        {
            GameObject.Find("announce").GetComponent<AnnounceList>().DispList();
        }

        private void DisableAnnounce()
        {
            // Whenever the announce tab is shown again, EnableAnnounce rebuilds the list with
            // DispList.
            GameObject.Find("announce").GetComponent<AnnounceList>().EraseList();
        }
    }
}
