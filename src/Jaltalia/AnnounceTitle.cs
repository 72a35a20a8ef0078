/*
 * Drives one row of the announcement list. Set copies an Announce in, formats its date and styles
 * the row as read or unread. The first row tints its own background instead of the arrow image.
 * Press returns every row in the owning AnnounceList to its idle look, highlights this row, writes
 * the read flag to the announcement's JSON file, reloads the notification badge and opens the
 * detail view. Set must run before Press, because Press relies on announceList, announce and
 * announce_id.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace Jaltalia
{
    public class AnnounceTitle : MonoBehaviour
    {
        [SerializeField]
        public TMP_Text titleText;
        public TMP_Text dateText;
        public GameObject imageCheck;
        public GameObject imageNext;
        private string announce_id;
        private bool is_first;
        private bool check;

        private AnnounceList announceList;

        private Announce announce;

        /// <summary>
        /// ff marks the top row, which hides imageNext and tints the whole row instead of the arrow
        /// image.
        /// </summary>
        public void Set(Announce announce , bool ff, AnnounceList al)
        {
            is_first = ff;
            check = announce.check;
            
            // お知らせリストの情報セット
            titleText.text = announce.title; // お知らせのタイトル名を設置
            this.announce = announce;

            // The offset parsed from released_at is kept and 9 hours are added to the clock time.
            // A UTC value of 13:00 therefore shows as 22:00.
            DateTimeOffset dateTimeOffset = DateTimeOffset.Parse(announce.released_at).AddHours(9);
            String WeekOfDay = "";
            WeekOfDay = DayOfWeekInJapanese.Get((int)dateTimeOffset.DayOfWeek);
            dateText.text = dateTimeOffset.ToString("yyyy/MM/dd（" + WeekOfDay + "）HH:mm"); // お知らせ日時を設置
            
            // 既読か未読かで色を変える
            if(check) {
                Check();
            } else {
                Unread();
            }

            announce_id = announce.announce_id;
            // This runs after Check or Unread, so the top row's arrow stays hidden whichever
            // styling was applied.
            if (is_first) {
                imageNext.SetActive(false);
            }
            
            // お知らせ詳細を呼び出すためのインスタンスを取得しておく
            announceList = al;

        }

        // 曜日取得(日本語)
        public string DayOfWeekString(int weekday)
        {
            string weekday_s = "";
            switch (weekday)
            {
                case 0:
                    weekday_s = "日";
                    break;
                case 1:
                    weekday_s = "月";
                    break;
                case 2:
                    weekday_s = "火";
                    break;
                case 3:
                    weekday_s = "水";
                    break;
                case 4:
                    weekday_s = "木";
                    break;
                case 5:
                    weekday_s = "金";
                    break;
                case 6:
                    weekday_s = "土";
                    break;
            }

            return weekday_s;
        }

        public void Press()
        {
            // Every row, including this one, is reset first so that only the pressed row ends up
            // highlighted.
            foreach(GameObject title in announceList.titleList)
            {
                title.GetComponent<AnnounceTitle>().Inactive();
            }
            // Active also sets check, so when another row is pressed later this row falls back to
            // the read styling.
            Active();
            AnnounceJsonSave();
            FindObjectOfType<TopCanvasController>().ReloadNotificationsTabBudge();

            announceList.DispDetail(announce);
            return;
        }
        
        /// <summary>
        /// Read styling hides the unread mark. The first row tints its background and the other
        /// rows tint the arrow image.
        /// </summary>
        private void Check()
        {
            if(is_first)
            {
                imageCheck.SetActive(false);
                imageNext.SetActive(false);
                GetComponent<Image>().color = new Color(0.937f, 0.952f, 0.964f, 1f);
            }
            else
            {
                imageCheck.SetActive(false);
                imageNext.GetComponent<Image>().color = new Color(0.937f, 0.952f, 0.964f, 1f);
            }
        }

        /// <summary>
        /// Mirrors Check, but shows imageCheck and uses white.
        /// </summary>
        private void Unread()
        {
            if(is_first)
            {
                imageCheck.SetActive(true);
                imageNext.SetActive(false);
                GetComponent<Image>().color = new Color(1, 1, 1, 1f);
            }
            else
            {
                imageCheck.SetActive(true);
                imageNext.GetComponent<Image>().color = new Color(1, 1, 1, 1f);
            }
        }

       private void Active()
        {
            if (is_first)
            {
                imageCheck.SetActive(false);
                GetComponent<Image>().color = new Color(0.337f, 0.372f, 0.439f, 1f);
                titleText.color = new Color(1, 1, 1, 1f);
                dateText.color = new Color(1, 1, 1, 1f);
            }
            else
            {
                imageCheck.SetActive(false);
                imageNext.GetComponent<Image>().color = new Color(0.337f, 0.372f, 0.439f, 1f);
                titleText.color = new Color(1, 1, 1, 1f);
                dateText.color = new Color(1, 1, 1, 1f);
            }
            check = true;
        }

        /// <summary>
        /// Restores the idle text colours, then reapplies read or unread styling according to
        /// check.
        /// </summary>
        private void Inactive()
        {
            titleText.color = new Color(0.2f, 0.2f, 0.2f, 1f);
            dateText.color = new Color(0.556f, 0.58f, 0.608f, 1f);
            if (check)
            {
                Check();
            }
            else
            {
                Unread();
            }
        }

        // checkがtrueのjsonを保存しておく
        public void AnnounceJsonSave(){
            // The file is read again rather than serialising the held Announce, so only check
            // changes on disk. ReadAllText throws if the file is missing.
            string path = Application.persistentDataPath + "/Announce/" + announce_id + ".json";
            string json = File.ReadAllText(path);
            Announce announce = JsonUtility.FromJson<Announce>(json);
            announce.check = true;
            json = JsonUtility.ToJson(announce);
            File.WriteAllText(path, json);
        }

        private void OnDestroy()
        {
            titleText = null;
            dateText = null;
            imageCheck = null;
            imageNext = null;
            announce_id = null;
            is_first = false;
            check = false;
            announceList = null;
            announce = null;
        }
    }
}
