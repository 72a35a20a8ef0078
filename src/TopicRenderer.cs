/*
 * Displays one row of a topic list. SetTopic stores the topic and styles it as unread, with the
 * check mark shown, or as read, with grey text and a pale background. Check marks an unread topic
 * as read both in memory and in its message JSON under the persistent data path. Start builds the
 * snippet text with a breadcrumb, and ShowLatestSendAt formats a send time. SetTopic must run
 * before Start, because Start reads topic.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jaltalia;
using Jaltalia.Messages;

public class TopicRenderer : MonoBehaviour
{
    [SerializeField]
    GameObject Snippet;
    [SerializeField]
    GameObject StatusIcon;
    [SerializeField]
    GameObject SendAt;
    [SerializeField]
    GameObject imageCheck;
    Topic topic;

    public void SetTopic(Topic t)
    {
        this.topic = t;
        if (!topic.opened)
        {
            imageCheck.SetActive(true);
        }
        else
        {
            // 既読扱いの topic
            imageCheck.SetActive(false);
            Snippet.GetComponent<Text>().color = new Color(0.196f, 0.196f, 0.196f);
            SendAt.GetComponent<Text>().color = new Color(0.196f, 0.196f, 0.196f);
            this.GetComponent<Image>().color = new Color(0.937f, 0.952f, 0.964f, 1f);
        }
    }

    public void Check()
    {
        if (!topic.opened)
        {
            // The message file is Message/<top_message_id>.json. It is read, its opened flag is
            // set, and it is written back before the in-memory flag changes. If reading fails, the
            // exception leaves the topic unread.
            String pfp = Application.persistentDataPath + "/" + "Message/" + topic.top_message_id + ".json";
            String json = System.IO.File.ReadAllText(pfp);
            Message m = JsonUtility.FromJson<Message>(json);

            m.opened = true;
            String json_out = JsonUtility.ToJson(m);
            System.IO.File.WriteAllText(pfp, json_out);

        }
        // The in-memory flag and check mark are updated even for topics that were already read, so
        // repeated calls are harmless.
        topic.opened = true;
        imageCheck.SetActive(false);
    }

    void Start()
    {
        string str = "";
        // The section is left out only when it equals "", so a null section still takes the
        // four-part form. The results are "block／chapter／section／term" or "block／chapter／term",
        // joined with full-width slashes.
        if (topic.section_name != "")
        {
            str = topic.block_name + "／" + topic.chapter_name + "／" + topic.section_name + "／" + topic.term_name;
        }
        else
        {
            str = topic.block_name + "／" + topic.chapter_name + "／" + topic.term_name;
        }
        Snippet.GetComponent<Text>().text = str + "\n" +
                                            topic.snippet + "\n";
    }

    public void ShowLatestSendAt(string latestsendat)
    {
        Text sendAt = SendAt.GetComponent<Text>();

        // The time is parsed and shifted to Setting.TimeSpanOffset. The weekday name is looked up
        // by its DayOfWeek number, with Sunday as 0, and placed inside the parentheses of a
        // "yyyy/MM/dd (day) HH:mm" 24-hour format.
        DateTimeOffset sentOff = DateTimeOffset.Parse(latestsendat).ToOffset(Setting.TimeSpanOffset);
        string sentOffJP = DayOfWeekInJapanese.Get((int)sentOff.DayOfWeek);

        sendAt.text = sentOff.ToString("yyyy/MM/dd (" + sentOffJP + ") HH:mm");
    }

    private void OnDestroy()
    {
        Snippet = null;
        StatusIcon = null;
        SendAt = null;
        imageCheck = null;
        topic = null;
    }
}
