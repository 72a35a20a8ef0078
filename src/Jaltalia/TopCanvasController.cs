using System;
using System.IO;
using System.Linq;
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
        /// Rows of the homework list (children "Title", "Deadline", "Submitted") and of the last
        /// learned terms (child "Title"), and the count of submitted homework.
        /// </summary>
        public GameObject homeworkPrefab;
        public Transform homeworkContent;
        public Text submittedAllNumberText;
        public GameObject lastLearnedPrefab;
        public Transform lastLearnedContent;

        void Start()
        {
            ReloadNotificationsTabBudge();

            HomeworkRepository homeworkRepository = new HomeworkRepository();
            submittedAllNumberText.text = homeworkRepository.LoadSubmittedAllNumber().ToString();
            foreach (Homework homework in homeworkRepository.Load().OrderBy(x => x.deadline))
            {
                GameObject row = Instantiate(homeworkPrefab, homeworkContent);
                row.name = homework.homework_id;
                row.transform.Find("Title").GetComponent<Text>().text = homework.title;
                row.transform.Find("Deadline").GetComponent<Text>().text = DateTimeOffset.Parse(homework.deadline).ToOffset(Setting.TimeSpanOffset).ToString("yyyy/MM/dd HH:mm");
                row.transform.Find("Submitted").gameObject.SetActive(homework.submitted);
                row.GetComponent<Button>().onClick.AddListener(() => OpenTerm(homework.workbook_id, homework.block_id, homework.chapter_id, homework.section_id, homework.term_id, 1));
            }

            foreach (LastLearnedQuestion question in new LastLearnedQuestionRepository().Load())
            {
                GameObject row = Instantiate(lastLearnedPrefab, lastLearnedContent);
                row.name = question.question_bundle_id;
                row.transform.Find("Title").GetComponent<Text>().text = question.title;
                row.GetComponent<Button>().onClick.AddListener(() => OpenTerm(question.workbook_id, question.block_id, question.chapter_id, question.section_id, question.term_id, 0));
            }
        }

        /// <summary>
        /// Opens the term's detail in the list tab, as a term row does. prev_homework is 1 for a
        /// homework item, so SaveSetting marks the answers as homework. A workbook opens only as
        /// the bookshelf shows it (GenerateBookShelf): with a licence file that is not expired.
        /// </summary>
        private void OpenTerm(string workbookId, string blockId, string chapterId, string sectionId, string termId, int prevHomework)
        {
            if (!Directory.GetFiles(Application.persistentDataPath + "/Licenses/", "*.json", SearchOption.AllDirectories)
                .Select(p => JsonUtility.FromJson<LicenseListData>(File.ReadAllText(p)))
                .Any(l => l.workbook_id == workbookId && DateTime.Compare(DateTime.Parse(l.expired_at), DateTime.Now) >= 0)) return;
            WorkbooksManager manager = FindObjectOfType<WorkbooksManager>();
            // The workbook id first: its setter resets the lower ids.
            manager.CurrentWorkBookId = workbookId;
            manager.CurrentBlockId = blockId;
            manager.CurrentChapterId = chapterId;
            manager.CurrentSectionId = sectionId;
            manager.CurrentTermId = termId;
            manager.OpenListButtonOnClick();
            PlayerPrefs.SetInt("prev_homework", prevHomework);
            manager.OpenDetailDisplay();
        }

        /// <summary>
        /// The reload (更新) button: Login reads the flag, skips the splash and syncs everything
        /// again before coming back here.
        /// </summary>
        public void PressReloadButton()
        {
            Login.pressReloadButton = true;
            FadeManager.Instance.LoadScene("LoginScene2", 0.25f);
        }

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
            homeworkPrefab = null;
            homeworkContent = null;
            submittedAllNumberText = null;
            lastLearnedPrefab = null;
            lastLearnedContent = null;
        }
    }
}
