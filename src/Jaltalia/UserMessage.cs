/*
 * Fills one message row like the teacher row but without a sender name: sent_at is parsed, shifted
 * to Setting.TimeSpanOffset and shown with the weekday, then the body.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{
	public class UserMessage : MonoBehaviour {
		[SerializeField] public Text textMessage;
		public Text textDate;

		public void SetMessage(Message m) {
			textDate.text = DateTimeOffset.Parse(m.sent_at).ToOffset(Setting.TimeSpanOffset).ToString("yyyy/MM/dd（ddd）HH:mm");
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
