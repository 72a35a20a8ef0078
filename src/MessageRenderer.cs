/*
 * Lays out one chat message. It picks one of two person icons by whether the sender is the
 * logged-in user, then writes the name and send time. Finally it sizes the message panel and its
 * outer container to fit the body text.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

using Jaltalia;

public class MessageRenderer : MonoBehaviour
{

	[SerializeField]
	private GameObject Human;
	[SerializeField]
	private GameObject MessageBody;

	[SerializeField]
	private GameObject human1;
	[SerializeField]
	private GameObject human2;

	private Message message;
	int count;
	float margin;
	GameObject messageRenderer;
	GameObject messagePanel;

	/// <summary>
	/// Repeats Start's layout for the new message; Start reads message, so a message must be set
	/// before Start runs.
	/// </summary>
	public void SetMessage(Message m)
	{
		this.message = m;
		Start();
	}

	// Use this for initialization
	void Start ()
	{
		User user = new User();
		AccessToken accessToken = new AccessToken();

		user.load();
		accessToken.load();

		messagePanel = MessageBody.transform.parent.gameObject;
		messageRenderer = MessageBody.transform.parent.parent.gameObject;
		margin = 30;
		string uuid;
		bool flag = true;
		
		// The sender id is compared as a string with the saved access-token uuid; a match shows
		// the saved classroom and name instead of sender_name.
		if (((object) message.sender_id).ToString() == accessToken.uuid) {
			uuid = user.classroom + " " + user.name;
		}else{
			flag = false;
			uuid = message.sender_name;
		}
		
		//自分なら　人２
		if(flag){
			human1.SetActive(false);
			human2.SetActive(true);
		//自分ではないなら　人１
		}else{
			human1.SetActive(true);
			human2.SetActive(false);
		}

		Text nameText = Human.GetComponent<Text>();
		RectTransform rt;

		if (!String.IsNullOrEmpty(message.sent_at)) {

			DateTimeStyles styles = DateTimeStyles.RoundtripKind;
			// The timestamp is parsed keeping its own offset, then shown in the offset from
			// Setting.TimeSpanOffset.
			DateTimeOffset sentAt = DateTimeOffset.Parse(message.sent_at, null, styles);

			nameText.text =  uuid + " " + sentAt.ToOffset(Setting.TimeSpanOffset).ToString("yyyy/MM/dd（ddd）HH:mm");

		} else {
			nameText.text = uuid;
		}

		MessageBody.GetComponent<Text>().text = message.body;
		rt = messagePanel.GetComponent<RectTransform>();

		// Each container adds 30 above and below. For example, a body with preferred height 100
		// gives a panel of 160 and an outer block of 220.
		rt.sizeDelta = new Vector2 (rt.rect.width, MessageBody.GetComponent<Text>().preferredHeight + margin + margin);

		RectTransform messageRect = messageRenderer.GetComponent<RectTransform>();

		messageRect.sizeDelta = new Vector2 (messageRect.rect.width, rt.rect.height + margin + margin);

	}

	private void OnDestroy()
	{
		Human = null;
		MessageBody = null;
		human1 = null;
		human2 = null;
		message = null;
		messageRenderer = null;
		messagePanel = null;
	}
}
