// WelcomeScene's home-screen part: the dashboard with homework, last learned terms and the reload button, the
// announcements, the message inbox and the outlook/reflection sheet, with the Inspector's wiring of their rows' prefabs.
using Jaltalia;
using Jaltalia.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The tab buttons here add to the ones the other home parts wire on the same tab bar.
        /// </summary>
        static void WelcomeScene_HomeMsg()
        {
            var tabs = GameObject.Find("Base Canvas/Tab Labels");
            var tab = tabs.GetComponent<Tab>();
            Button(tabs, "Top Tab", tab.PressTop);
            Button(tabs, "Messages Tab", tab.PressMessage);
            Button(tabs, "Notifications Tab", tab.PressAnnounce);

            // The dashboard: homework and last learned rows, the reload button, the announcements' badge.
            var top = GameObject.Find("TopCanvas");
            var dashboard = top.GetComponent<TopCanvasController>();
            // Budge is the child's name in the hierarchy.
            dashboard.notificationsTabBudge = Child(tabs, "Notifications Tab/Budge");
            dashboard.notificationsTabBudgeNum = Child<Text>(dashboard.notificationsTabBudge, "Num");
            dashboard.homeworkContent = Child(top, "TopPanel/Homework/Content").transform;
            dashboard.submittedAllNumberText = Child<Text>(top, "TopPanel/Homework/SubmittedAllNumber");
            dashboard.lastLearnedContent = Child(top, "TopPanel/LastLearned/Content").transform;
            // Homework rows have Title and Deadline texts; last-learned rows have only Title.
            dashboard.homeworkPrefab = MsgRow("Prefabs/Top/HomeworkItem", "Title", "Deadline");
            // The fixed label is written on the prefab, so every copied row carries it.
            Child<Text>(dashboard.homeworkPrefab, "Submitted").text = "提出済み";
            dashboard.lastLearnedPrefab = MsgRow("Prefabs/Top/LastLearnedItem", "Title");
            Button(top, "TopPanel/ReloadButton", dashboard.PressReloadButton);

            // Announcements: the list and the detail; a row's onClick is AnnounceTitle.Press.
            var announce = GameObject.Find("CanvasAnnounce");
            var list = GameObject.Find("announce").GetComponent<AnnounceList>();
            list.canvasAnnounceList = Child(announce, "AnnouncePanel");
            list.listScrollView = Child(list.canvasAnnounceList, "Scroll View", typeof(ScrollWheel));
            list.content = Child(list.listScrollView, "Viewport/Content");
            list.canvasAnnounceDetail = Child(announce, "AnnounceDetail");
            // The detail starts hidden, with the list showing.
            list.canvasAnnounceDetail.SetActive(false);
            list.detailScrollView = Child(list.canvasAnnounceDetail, "Scroll View", typeof(ScrollWheel));
            list.textDetailTitle = Child<TMP_Text>(list.canvasAnnounceDetail, "Title");
            list.textDetailSender = Child<TMP_Text>(list.canvasAnnounceDetail, "Sender");
            list.textDetailMessage = Child<TMP_Text>(list.detailScrollView, "Viewport/Content/Message");
            list.sender = Child<Image>(list.canvasAnnounceDetail, "SenderIcon");
            // textPrefab1 is already on the list; only its row's children are wired here.
            var title = list.textPrefab1.GetComponent<AnnounceTitle>();
            title.titleText = Child<TMP_Text>(title.gameObject, "Title");
            title.dateText = Child<TMP_Text>(title.gameObject, "Date");
            title.imageCheck = Child(title.gameObject, "Image");
            title.imageNext = Child(title.gameObject, "Next");

            // The inbox: topics on the left (Tab clicks the first to show), the thread of one on the right.
            var message = Root("MessageCanvas", typeof(MessageList));
            Set(tab, "canvasMessage", message);
            Set(tab, "canvasMessagePopup", Root("MessagePopupCanvas"));
            tab.sendMessage = Child(message, "SendMessage");
            tab.messageUnreadTopicCircle = Child(tabs, "Messages Tab/UnreadCircle");
            tab.messageUnreadTopicNum = Child<Text>(tab.messageUnreadTopicCircle, "Num");
            var inbox = message.GetComponent<MessageList>();
            inbox.topicContent = Child(message, "MessagePanel/Scroll View/Viewport/Content").transform;
            var thread = Child(message, "MessagePanel/Thread");
            // The thread panel also serves as the tab's message contents.
            tab.tabContentsMessage = thread;
            inbox.threadTitle = Child<Text>(thread, "ThreadHeaderPanel/ThreadMenu/ThreadTitle");
            inbox.threadQuestion = Child<Text>(thread, "ThreadHeaderPanel/ThreadMenu/ThreadQuestion");
            inbox.threadContent = Child(thread, "ThreadBodyPanel/Viewport/Content").transform;
            var arrow = Child(thread, "ThreadHeaderPanel/ThreadMenu/Arrow", typeof(ThreadArrowButton)).GetComponent<ThreadArrowButton>();
            // Each pair is a field and a path under the thread; an empty path means the thread
            // object itself.
            foreach (var (field, path) in new[] { ("topicRenderer", ""), ("threadHeaderPanel", "ThreadHeaderPanel"), ("threadMenu", "ThreadHeaderPanel/ThreadMenu"),
                ("threadTitle", "ThreadHeaderPanel/ThreadMenu/ThreadTitle"), ("threadQuestion", "ThreadHeaderPanel/ThreadMenu/ThreadQuestion"),
                ("threadModelAnswer", "ThreadHeaderPanel/ThreadMenu/ThreadModelAnswer"), ("threadBodyPanel", "ThreadBodyPanel"),
                ("threadBorder1", "ThreadHeaderPanel/ThreadMenu/Border1"), ("threadBorder2", "ThreadHeaderPanel/ThreadMenu/Border2") })
                Set(arrow, field, path == "" ? thread : Child(thread, path));
            OnClick(arrow.gameObject, arrow.OnClick);
            inbox.topicPrefab = Resources.Load<GameObject>("Prefabs/Message/TopicRenderer");
            // The field imageCheck takes the child named Image; the other field names equal their
            // child names.
            foreach (var (field, path) in new[] { ("Snippet", "Snippet"), ("StatusIcon", "StatusIcon"), ("SendAt", "SendAt"), ("imageCheck", "Image") })
                Set(inbox.topicPrefab.GetComponent<TopicRenderer>(), field, Child(inbox.topicPrefab, path));
            inbox.teacherMessagePrefab = Resources.Load<GameObject>("Prefabs/Message/TeacherMessage");
            var teacher = inbox.teacherMessagePrefab.GetComponent<TeacherMessage>();
            teacher.textMessage = Child<Text>(teacher.gameObject, "Message");
            teacher.textDate = Child<Text>(teacher.gameObject, "Date");
            inbox.userMessagePrefab = Resources.Load<GameObject>("Prefabs/Message/UserMessage");
            var user = inbox.userMessagePrefab.GetComponent<UserMessage>();
            user.textMessage = Child<Text>(user.gameObject, "Message");
            user.textDate = Child<Text>(user.gameObject, "Date");

            // The sheet: its send and close buttons, and the rows SheetInitializer builds from SheetParts.
            var sheet = GameObject.Find("SheetCanvas");
            var layout = Child(sheet, "SheetBackgroundPanel/SheetPanel/SheetLayoutPanel");
            var send = Child(layout, "SheetContent/Scroll View/Viewport/Content/Panel/Button").GetComponent<SheetSendButton>();
            Set(send, "commonDialog", GameObject.Find("Canvas_CommonDialog"));
            // The send button sits inside the scroll content, under the form rows.
            OnClick(send.gameObject, send.Send);
            var close = Child(layout, "SheetHeader/CloseButton", typeof(ButtonCloseSheets)).GetComponent<ButtonCloseSheets>();
            OnClick(close.gameObject, close.OnClick);
            var form = Resources.Load<GameObject>("Prefabs/List/SheetParts/FormPairPanel");
            Child<TMP_Text>(form, "Heading");
            // The sheet rows instantiated from these prefabs carry this wiring.
            SheetField(form, "Input");
            var pair = Resources.Load<GameObject>("Prefabs/List/SheetParts/ContentFormPairPanel");
            Child<TMP_Text>(pair, "QuestionHeading");
            Child<TMP_Text>(pair, "Question");
            Child<TMP_Text>(pair, "OutlookHeading");
            SheetField(pair, "OutlookInput");
            Child<TMP_Text>(pair, "ReviewHeading");
            SheetField(pair, "ReviewInput");
        }

        // A list row's prefab: its texts, and a button (the blank rule adds it on the copies).
        static GameObject MsgRow(string prefab, params string[] texts)
        {
            var row = Resources.Load<GameObject>(prefab);
            // The texts are only looked up; the row is returned as loaded.
            foreach (var text in texts) Child<Text>(row, text);
            return row;
        }

        // A sheet's input field (FormSetting listed in prefabs.homemsg.json) with its text, the prefab's second TMP_Text.
        static void SheetField(GameObject prefab, string path)
        {
            Child<TMP_InputField>(prefab, path);
            Child<TMP_Text>(prefab, path + "/Text");
        }
    }
}
