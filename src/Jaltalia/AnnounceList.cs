/*
 * Builds the announcement list at startup from every JSON file under the persistent-data Announce
 * folder. Announcements that are already closed or not yet released are skipped, and the rest are
 * shown newest first. Each visible one is instantiated from the prefab, handed a reference to this
 * list through AnnounceTitle.Set, and kept in titleList so that a pressed row can restyle the
 * others. A pressed row calls DispDetail, which fills the detail canvas. DispList, EraseList and
 * ResetScroll only toggle canvases and reset scroll positions.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.IO;
using TMPro;
using System.Linq;
using Shapes2D;

namespace Jaltalia
{
    public class AnnounceList : MonoBehaviour
    {
        public GameObject content;
        public GameObject textPrefab1; 
        public GameObject canvasAnnounceList;
        public GameObject canvasAnnounceDetail;
        public List<GameObject> titleList;
        public GameObject detailScrollView;
        public GameObject listScrollView;
        public TMP_Text textDetailTitle;
        public TMP_Text textDetailMessage;
        public TMP_Text textDetailSender;
        public Image sender;
        private TMP_Text noAnnounceText;

        private Sprite sender1;
        private Sprite sender2;

        private int firstAnnounceRoundnessTopLeft = 60;
        private string cbtIconPath = "Images/List/cbt_logo_2";


        // Start is called before the first frame update
        void Start()
        {
            // The placeholder text is found by its hierarchy path. If that child is renamed, Find
            // returns null and GetComponent throws.
            noAnnounceText = canvasAnnounceList.transform.Find("Scroll View/Viewport/Text").GetComponent<TMP_Text>();
            noAnnounceText.text = SentenceController.sentence.NoAnnounceText;

            GameObject imageScrollBg =  canvasAnnounceList.transform.Find("Scroll View/ImageScrollBg").gameObject;
            Transform transform = imageScrollBg.transform;
            Vector3 position = transform.localPosition;
            // The width is kept so that both layouts below change only the background's height and
            // y position.
            float sizeDeltaX = imageScrollBg.GetComponent<RectTransform>().sizeDelta.x;

            sender1 = Resources.Load<Sprite>("Images/Announce/sender1");
            sender2 = Resources.Load<Sprite>("Images/Announce/sender2");

            CustomAnnounceLogoCBT();

            // お知らせファイルの一覧を取得
            string[] announce_list = Directory.GetFiles(Application.persistentDataPath + "/Announce/", "*.json", System.IO.SearchOption.AllDirectories);
            // With no files, the background moves to y 0 and is 970 tall so the placeholder shows.
            // Otherwise it sits at y -30.5 and is 906 tall.
            if (announce_list.Length == 0) {
                noAnnounceText.gameObject.SetActive(true);
                position.y = 0f;
                transform.localPosition = position;
                imageScrollBg.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDeltaX, 970f);
                return;
            }
            noAnnounceText.gameObject.SetActive(false);
            position.y = -30.5f;
            transform.localPosition = position;
            imageScrollBg.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDeltaX, 906f);

            // is_first and firstLoop both flip on the first row actually shown, after filtering. A
            // skipped closed announcement therefore never takes the first-row styling.
            bool is_first = true;

            // お知らせオブジェクト生成前の処理
            List<Announce> announces = new List<Announce>();
            foreach(string filename in announce_list){
                string jsonAnnounce = File.ReadAllText(filename);
                Announce announce = JsonUtility.FromJson<Announce>(jsonAnnounce);
                announces.Add(announce);
            }
            bool firstLoop = true; // 最初の要素か要素以外で表示を分けるための判定
            // released_at is compared as text, not as dates, so newest-first holds only while all
            // timestamps share one format and offset. Equal timestamps fall back to descending
            // title.
            foreach (Announce announce in announces.OrderByDescending(d => d.released_at).ThenByDescending(n => n.title)) {
                // A null closed_at means the announcement never closes, and a null released_at
                // means it shows at once. A non-null value that fails to parse throws and aborts
                // the rest of Start.
                if(announce.closed_at != null && DateTimeOffset.Parse(announce.closed_at) < DateTimeOffset.UtcNow) continue;
                if(announce.released_at != null && DateTimeOffset.Parse(announce.released_at) > DateTimeOffset.UtcNow) continue;
                GameObject titleInstance = Instantiate(textPrefab1, content.transform);
                // Passing this lets the row reach titleList and DispDetail when it is pressed.
                titleInstance.GetComponent<AnnounceTitle>().Set(announce , is_first, this);
                is_first  = false;
                titleList.Add(titleInstance);

                if (firstLoop)
                {
                    // Only the top visible row gets the rounded top-left corner, set from
                    // firstAnnounceRoundnessTopLeft (60).
                    titleInstance.GetComponent<Shape>().settings.roundnessTopLeft = firstAnnounceRoundnessTopLeft;
                    firstLoop = false;
                }
            }

            listScrollView.GetComponent<ScrollWheel>().Reset();
        }

        public void ResetScroll()
        {
            // 1 is the top of a ScrollRect's vertical range, so both views return to their first
            // line.
            detailScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
            listScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        }

        public void DispList(){
            canvasAnnounceList.SetActive(true);
        }

        public void EraseList()
        {
            canvasAnnounceList.SetActive(false);
            canvasAnnounceDetail.SetActive(false);
        }

        public void DispDetail(Announce announce)
        {
            canvasAnnounceDetail.SetActive(true);
            
            // 発信日時、SNSと同じ表記にしようとしてる
            DateTimeOffset dateTimeOffset = ((DateTimeOffset)System.DateTime.Parse(announce.released_at)).ToOffset(Setting.TimeSpanOffset);
            String WeekOfDay = DayOfWeekInJapanese.Get((int)dateTimeOffset.DayOfWeek);
            string releasedAt = dateTimeOffset.ToString("yyyy/MM/dd（" + WeekOfDay + "）HH:mm");
            
            // 送信者と発信日時をセット
            string senderWithDateTime =  announce.sender + "     " + releasedAt;

            textDetailTitle.text = announce.title;
            textDetailMessage.text = announce.description;
            textDetailSender.text = senderWithDateTime;
            // Only the fixed operator sender string selects sender1. Every other sender, including
            // null, gets sender2.
            bool mana = true;
            if(announce.sender == "Mana.think@運営事務局")
            {
                mana = false;
            }
            if (mana)
            {
                sender.sprite = sender2;
            }
            else
            {
                sender.sprite = sender1;
            }

            detailScrollView.GetComponent<ScrollWheel>().Reset();
        }

        private string CustomNoAnnounceText()
        {
            if (Setting.IsDrametia())
            {
                return "おしらせは ありません。";
            }
            return "お知らせはありません。";
        }

        private void CustomAnnounceLogoCBT()
        {
            // Only when Setting.IsDrametia() is true does the list logo switch to the cbt sprite,
            // at width 528 with its height unchanged.
            if (!Setting.IsDrametia()) return;

            Image listBgLogo = listScrollView.transform.Find("ImageBg/ImageLogo").GetComponent<Image>();
            listBgLogo.sprite = Resources.Load<Sprite>(cbtIconPath);
            var rect = listBgLogo.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(528, rect.sizeDelta.y);
        }

        private void OnDestroy()
        {
            content = null;
            textPrefab1 = null;
            canvasAnnounceList = null;
            canvasAnnounceDetail = null;
            titleList = null;
            detailScrollView = null;
            listScrollView = null;
            textDetailTitle = null;
            textDetailMessage = null;
            textDetailSender = null;
            sender = null;
            noAnnounceText = null;
            sender1 = null;
            sender2 = null;
        }
    }
}
