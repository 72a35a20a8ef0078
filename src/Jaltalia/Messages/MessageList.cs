using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia.Messages
{
	/// <summary>
	/// Builds the inbox from the messages stored under persistentDataPath/Message: one topic row
	/// per question, the newest first, and the thread of a topic when its row is pressed. It is
	/// built at the start and again while it is shown when messages have been stored since (the
	/// tab's fetch stores them after the inbox has opened).
	/// </summary>
	public class MessageList : MonoBehaviour
	{
		public Transform topicContent;
		public GameObject topicPrefab;
		public Transform threadContent;
		public GameObject teacherMessagePrefab;
		public GameObject userMessagePrefab;
		public Text threadTitle;
		public Text threadQuestion;

		private List<Message> messages = new List<Message>();
		// The key of the thread on show, which is shown again when the list is built again.
		private string shownKey;

		void Start()
		{
			Build();
		}

		void Update()
		{
			string path = JaltaliaPath.MessagePath();
			if (GetComponent<Canvas>().enabled && Directory.Exists(path) && Directory.GetFiles(path, "*.json").Length != messages.Count)
			{
				Build();
			}
		}

		private void Build()
		{
			foreach (Transform child in topicContent)
			{
				Destroy(child.gameObject);
			}
			messages.Clear();
			string path = JaltaliaPath.MessagePath();
			if (Directory.Exists(path))
			{
				foreach (string filename in Directory.GetFiles(path, "*.json"))
				{
					messages.Add(JsonUtility.FromJson<Message>(File.ReadAllText(filename)));
				}
			}
			// A thread is the messages about one question, oldest first; those sent together (one
			// second: a text with its model and user answers, message_type 0, 1, 2) in the order
			// sent. Its topic is the first of the latest sent, the user's text.
			int unread = 0;
			Action showAgain = null;
			foreach (var thread in messages.GroupBy(m => Key(m.question_id, m.is_original_question))
				.Select(g => g.OrderBy(m => DateTimeOffset.Parse(m.sent_at)).ThenBy(m => m.message_type).ToList())
				.OrderByDescending(t => DateTimeOffset.Parse(t[t.Count - 1].sent_at)))
			{
				Message latest = thread.First(m => DateTimeOffset.Parse(m.sent_at) == DateTimeOffset.Parse(thread[thread.Count - 1].sent_at));
				Topic topic = new Topic(latest);
				if (!topic.opened) unread++;
				GameObject row = Instantiate(topicPrefab, topicContent);
				TopicRenderer renderer = row.GetComponent<TopicRenderer>();
				renderer.SetTopic(topic);
				renderer.ShowLatestSendAt(latest.sent_at);
				row.GetComponent<Button>().onClick.AddListener(() => DispThread(topic, thread, renderer));
				if (Key(latest.question_id, latest.is_original_question) == shownKey) showAgain = () => DispThread(topic, thread, renderer);
			}

			Tab tab = FindObjectOfType<Tab>();
			tab.messageUnreadTopicCircle.SetActive(unread > 0);
			tab.messageUnreadTopicNum.text = unread.ToString();
			showAgain?.Invoke();
		}

		private static string Key(string questionId, bool isOriginalQuestion)
		{
			return questionId + "/" + isOriginalQuestion;
		}

		/// <summary>
		/// Shows the thread oldest first, the user's own messages apart from the teacher's, and
		/// marks the topic read.
		/// </summary>
		private void DispThread(Topic topic, List<Message> thread, TopicRenderer renderer)
		{
			shownKey = Key(topic.question_id, topic.is_original_question);
			foreach (Transform child in threadContent)
			{
				Destroy(child.gameObject);
			}
			threadTitle.text = topic.block_name + "／" + topic.chapter_name + "／" + topic.term_name;
			threadQuestion.text = topic.question_texts == null ? "" : string.Join("\n", topic.question_texts);
			string uuid = PlayerPrefs.GetString("uuid");
			foreach (Message m in thread)
			{
				if (m.sender_id == uuid)
				{
					Instantiate(userMessagePrefab, threadContent).GetComponent<UserMessage>().SetMessage(m);
				}
				else
				{
					Instantiate(teacherMessagePrefab, threadContent).GetComponent<TeacherMessage>().SetMessage(m);
				}
			}
			if (!topic.opened)
			{
				renderer.Check();
				Tab tab = FindObjectOfType<Tab>();
				int unread = int.Parse(tab.messageUnreadTopicNum.text) - 1;
				tab.messageUnreadTopicCircle.SetActive(unread > 0);
				tab.messageUnreadTopicNum.text = unread.ToString();
			}
		}

		private void OnDestroy()
		{
			topicContent = null;
			topicPrefab = null;
			threadContent = null;
			teacherMessagePrefab = null;
			userMessagePrefab = null;
			threadTitle = null;
			threadQuestion = null;
			messages = null;
		}
	}
}
