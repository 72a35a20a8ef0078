using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{
    /// <summary>
    /// Controller of the welcome scene's top canvas (the dashboard) and the badge on the
    /// notifications tab.
    /// </summary>
    public class TopCanvasController : MonoBehaviour
    {
        /// <summary>
        /// The badge on "Notifications Tab" and its count text.
        /// </summary>
        public GameObject notificationsTabBudge;
        public Text notificationsTabBudgeNum;

        /// <summary>
        /// Counts the stored announcements that are shown in the list (released and not closed,
        /// as AnnounceList filters them) and not yet read, and shows the count on the badge, which
        /// is hidden at zero.
        /// </summary>
        public void ReloadNotificationsTabBudge()
        {
            int unread = 0;
            string path = Application.persistentDataPath + "/Announce/";
            if (Directory.Exists(path))
            {
                foreach (string filename in Directory.GetFiles(path, "*.json"))
                {
                    Announce announce = JsonUtility.FromJson<Announce>(File.ReadAllText(filename));
                    if (announce.check) continue;
                    if (announce.closed_at != null && DateTimeOffset.Parse(announce.closed_at) < DateTimeOffset.UtcNow) continue;
                    if (announce.released_at != null && DateTimeOffset.Parse(announce.released_at) > DateTimeOffset.UtcNow) continue;
                    unread++;
                }
            }
            notificationsTabBudge.SetActive(unread > 0);
            notificationsTabBudgeNum.text = unread.ToString();
        }

        private void OnDestroy()
        {
            notificationsTabBudge = null;
            notificationsTabBudgeNum = null;
        }
    }
}
