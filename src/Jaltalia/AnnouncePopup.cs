/*
 * Shows one announcement in a popup canvas by reading persistentDataPath/Announce/<id>.json, then
 * marks it read by writing the file back with check set. Close only disables the canvas.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;

namespace Jaltalia
{
    public class AnnouncePopup : MonoBehaviour
    {
        public Text textTitle;
        public Text textContent;
        public Text textDate;
        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void DispPopup(string announce_id)
        {
            gameObject.GetComponent<Canvas>().enabled = true;
            string jsonAnnounce = null;
            string path = Application.persistentDataPath + "/Announce/";
            // ReadAllText throws if no file exists for announce_id.
            jsonAnnounce = File.ReadAllText(path + announce_id + ".json");
            Announce announce = JsonUtility.FromJson<Announce>(jsonAnnounce);
            textTitle.text = announce.title;
            textContent.text = announce.description;
            DateTimeOffset dateTimeOffset = (DateTimeOffset)DateTime.Parse(announce.released_at);
            // The date is shifted to Setting.TimeSpanOffset and shows only month, day and time.
            textDate.text = dateTimeOffset.ToOffset(Setting.TimeSpanOffset).ToString("MM/dd HH:mm");

            // The file is rewritten only on the first view, so later opens leave it untouched.
            if (!announce.check)
            {
                announce.check = true;
                jsonAnnounce = JsonUtility.ToJson(announce);
                File.WriteAllText(path + announce_id +".json",jsonAnnounce);
            }
        }

        public void Close()
        {
            gameObject.GetComponent<Canvas>().enabled = false;
        }

        private void OnDestroy()
        {
            textTitle = null;
            textContent = null;
            textDate = null;
        }
    }
}
