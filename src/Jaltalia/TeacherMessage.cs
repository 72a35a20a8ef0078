/*
 * Fills one message row from a Message: the sender name, two full-width spaces, and sent_at
 * shifted to Setting.TimeSpanOffset with the weekday, then the body. OnDestroy drops the Text
 * references.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{
	public class TeacherMessage : MonoBehaviour {
		[SerializeField] public Text textMessage;
		public Text textDate;

		public void SetMessage(Message m) {
			textDate.text = m.sender_name + "　　" + DateTimeOffset.Parse(m.sent_at).ToOffset(Setting.TimeSpanOffset).ToString("yyyy/MM/dd（ddd）HH:mm");
			textMessage.text = m.body;
		}
		// メモリリーク対策
		// 参照に関する詳細は資料参照
		void OnDestroy()
		{
			textMessage = null;
			textDate = null;
		}
	}
}
