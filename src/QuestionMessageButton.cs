/*
 * Sends the user's message about the current question to the message API and stores the outcome on
 * disk. While MessageSendCount for the question is zero, the model answer and the user's own
 * answer are also attached. OnClick disables the button and builds a JSON body from the question
 * list, the Manager's answer types and Controller formatting methods. That body is kept in
 * requestBodyUnsent before the call. On success, each returned message is written to its own file
 * under Message. A failure with no response text saves the kept body under MessageUnsent. Every
 * outcome shows a dialog whose OK handler, MessageClose, restores the button and closes the panel.
 */
using Jaltalia;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class QuestionMessageButton : MonoBehaviour {

    [SerializeField]
    private GameObject messagePanel;
    [SerializeField]
    private GameObject MessageInput;
    private GameObject commonDialog;
    private CommonDialog ca;
    private Manager manager;
    private Controller controller;
    private QuizSetting quizSetting;
    private string requestBodyUnsent;

    void Start()
    {
        ca = GameObject.Find("Canvas_CommonDialog").GetComponent<CommonDialog>();
        manager = FindObjectOfType<Manager>();
        controller = FindObjectOfType<Controller>();
        quizSetting = FindObjectOfType<QuizSetting>();
    }

    public void OnClick()
    {
        // The button stays non-interactable until MessageClose runs, so a second click cannot send
        // again while a request is pending.
        gameObject.GetComponent<Button>().interactable = false;
        SendMessage();
    }

    private void SendMessage()
    {
        List<Questions> questions = null;
        // In review mode, the question list comes from the review data object whose name ends with
        // the ReviewDataIndex stored in PlayerPrefs. Otherwise it comes from the StudySceneData
        // instance.
        if (manager.ReviewDisplayFlag == true)
        {
            int reviewData = PlayerPrefs.GetInt("ReviewDataIndex");
            questions = GameObject.Find("ReviewStudyDataObject" + reviewData).GetComponent<StudySceneReviewData>().questions;
        }
        else
        {
            questions = StudySceneData.Instance.GetComponent<StudySceneData>().questions;
        }

        // CurrentQuestionIndex is one-based. Subtracting one gives the shared index into
        // questions, AnswerTypeList and MessageSendCount.
        var holdQuestionbundleIndex = manager.CurrentQuestionIndex - 1;

        var question_id = questions[holdQuestionbundleIndex].id;
        var inputfield = MessageInput.GetComponent<InputField>();
        var api = new Api();

        StringBuilder answerSB = new StringBuilder();
        StringBuilder userSB = new StringBuilder();

        // For each answer-type entry of this question, the entry's name is added to both builders.
        // Then the model and user answers are added using the Controller pair that matches the
        // type code: Word for A, Select for B, Essay for C. An unknown code leaves only the name.
        if (manager.AnswerTypeList.ContainsKey(holdQuestionbundleIndex))
        {
            foreach (var kv in manager.AnswerTypeList[holdQuestionbundleIndex])
            {
                var key = kv.Key;
                var value = kv.Value;

                answerSB.Append(controller.BranchQuestionNameText(key));
                userSB.Append(controller.BranchQuestionNameText(key));
                switch (value)
                {
                    case "A":
                        answerSB = controller.WordModelAnswerMessageContentSB(key, answerSB);
                        userSB = controller.WordUserAnswerMessageContentSB(key, userSB);
                        break;
                    case "B":
                        answerSB = controller.SelectModelAnswerMessageContentSB(key, answerSB);                       
                        userSB = controller.SelectUserAnswerMessageContentSB(key, userSB);
                        break;
                    case "C":
                        answerSB = controller.EssayModelAnswerMessageContentSB(key, answerSB);
                        userSB = controller.EssayUserAnswerMessageContentSB(key, userSB);
                        break;
                }

          
            }
        }

        var accessToken = new AccessToken();
        accessToken.load(); 

        var MakeSendJsonCount = 0;
        // Example: the first send for a question builds three messages, of types 0, 1 and 2,
        // holding the typed text, the model answer and the user's answer. Once the count is above
        // zero, only the typed text is sent.
        if(manager.MessageSendCount[holdQuestionbundleIndex] == 0)
        {
            MakeSendJsonCount = 3;
        }
        else
        {
            MakeSendJsonCount = 1;
        }

        var messageSend = new Jaltalia.MessageSend();
        var messageSendJsonTexts = new string[MakeSendJsonCount];
        var messageUser = new Jaltalia.User();
        
        messageUser.load();
        
        for (int i = 0; i < MakeSendJsonCount; i++)
        {
            messageSend = new Jaltalia.MessageSend();

            messageSend.question_id = question_id;
            messageSend.is_original_question = manager.IsOriginalQuestionBundle;
            // The type 1 and type 2 bodies each get a fixed prefix in front of the built answer
            // text.
            if (i == 0)
            {
                messageSend.message_type = 0;
                messageSend.body = inputfield.text;
            }
            else if (i == 1)
            {
                messageSend.message_type = 1;
                messageSend.body = "正解: " + answerSB.ToString();
            }
            else
            {
                messageSend.message_type = 2;
                messageSend.body = "解答: " + userSB.ToString();
            }
            // Each message is serialized on its own, and the messages array is then assembled by
            // string concatenation.
            messageSendJsonTexts[i] = JsonUtility.ToJson(messageSend);
        }

        string requestBody = null;
        if (MakeSendJsonCount == 3)
        {
          requestBody = "{\"messages\":[" + messageSendJsonTexts[0] + ", " + messageSendJsonTexts[1] + ", " + messageSendJsonTexts[2] + "]}";
        }
        else if (MakeSendJsonCount == 1)
        {
            requestBody = "{\"messages\":[" + messageSendJsonTexts[0] + "]}";
        }
        else
        {
          requestBody = null;
        }
        // Kept so that the failure handler can save exactly this body for a later resend.
        requestBodyUnsent = requestBody;
        api.Call(ApiCode.MESSAGE_SEND, "POST", requestBody, QuestionMessageSendSuccess, QuestionMessageFailedSuccess, accessToken, null);
    }

    public void QuestionMessageSendSuccess(JsonNode json, string responseText = null)
    {
        // The index is read from the Manager when the response arrives. The count that gets
        // incremented is therefore that of whichever question is current at that moment.
        var holdQuestionbundleIndex = manager.CurrentQuestionIndex - 1;
        
        if (json["code"].GetInt() == Codes.SUCCESS)
        {
            foreach (JsonNode obj in json["data"]["messages"])
            {
                // Each returned message is reserialized with MiniJSON and parsed into Message.
                // Messages whose sender_id equals the uuid in PlayerPrefs are marked opened. Each
                // message is written to Message/<id>.json, replacing any earlier file with the
                // same id.
                Message messageBox = JsonUtility.FromJson<Message>(MiniJSON.Json.Serialize(obj.obj));
                string fileName = messageBox.id;
                if (messageBox.sender_id == PlayerPrefs.GetString("uuid"))
                {
                    messageBox.opened = true;
                }
                string jsonText = JsonUtility.ToJson(messageBox);
                string dirPath = Application.persistentDataPath + "/Message/";
                string filePath = dirPath + fileName + ".json";
                if (!System.IO.Directory.Exists(dirPath))
                {
                    System.IO.Directory.CreateDirectory(dirPath);
                }
                System.IO.File.WriteAllText(filePath, jsonText);
            }

            // After this increment, later sends for the question carry only the typed text.
            manager.MessageSendCount[holdQuestionbundleIndex]++;
            ca.initialize("メッセージを送信しました。", "OK", MessageClose, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            // responseText defaults to null here, so a non-success code without response text also
            // takes the unsent-save path.
            QuestionMessageFailedSuccess(responseText);
        }
    }

    public void QuestionMessageFailedSuccess(string responseText)
    {
        // A null responseText is treated as no response. The kept body is saved under a new GUID
        // file name in MessageUnsent, and a dialog is shown. A response equal to "error: group not
        // exists" after trimming gets its own dialog, and any other response gets a general one.
        // Neither of those two saves anything.
        if (responseText == null)
        {
            Guid guid = Guid.NewGuid();
            string guid_string = guid.ToString();

            string path = Application.persistentDataPath + "/MessageUnsent/";
            string fileName = path + guid_string + ".json";
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
 
            System.IO.File.WriteAllText(fileName, requestBodyUnsent); 
            ca.initialize("メッセージの送信に失敗しました。\n未送信メッセージを送信するため、インターネットに接続し、問題一覧画面で更新ボタンを押してください", "OK", MessageClose, null, null, true, TextAnchor.MiddleCenter);
        }
        else if (responseText.Trim() == "error: group not exists")
        {
            ca.initialize("グループに所属していないため、\nメッセージ送信に失敗しました", "OK", MessageClose, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            ca.initialize("メッセージ送信に失敗しました。", "OK", MessageClose, null, null, true, TextAnchor.MiddleCenter);
        }
    }

    private void RedoMessage()
    {
        gameObject.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// OK handler for every dialog shown by this class. It also clears ModalWindowFlag and empties
    /// the input before hiding the panel.
    /// </summary>
    private void MessageClose()
    {
        gameObject.GetComponent<Button>().interactable = true;
        manager.ModalWindowFlag = false;
        MessageInput.GetComponent<InputField>().text = "";
        messagePanel.SetActive(false);
        
    }
    
    private void OnDestroy()
    {
        manager = null;
        ca = null;
        commonDialog = null;
        controller = null;
        quizSetting = null;
        requestBodyUnsent = null;
    }
}
