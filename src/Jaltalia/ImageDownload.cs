/*
 * Downloads every image that a set of study questions needs. Start serializes the question data to
 * JSON, loadingImageStart collects the image ids, and GetImageInfo asks the media API to describe
 * them; OnMediaSuccess saves each description and arms the loop in Update. Update fetches one
 * image at a time: nextLoadImage runs an HttpClient request on a worker thread that hands the
 * stream back through static fields, and WinSaveImage writes it on the main thread. The loading
 * scene ends by loading the study scene, while a list button waits its turn in the
 * WorkbooksManager queue and destroys itself when done. Failures, lost connectivity and stalls
 * open the common dialog.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using BestHTTP;
using MiniJSON;

namespace Jaltalia
{

public class ImageDownload : MonoBehaviour
{
    public Image imageProgress;
    public Image imageLoadingTitle;
    public Image imageLoadingTitle2;
    public Image imageProgressBg;
    public Text imageProgressText;
    /// <summary>
    /// Holds waitingImageDownloadList, the queue of button names. Only the instance whose transform
    /// name is at its head advances.
    /// </summary>
    private WorkbooksManager manager;

    /// <summary>
    /// Request is how many media records came back, Current how many downloads have been started,
    /// and Complete how many have been saved. While an image is downloading, Current is one ahead
    /// of Complete.
    /// </summary>
    public int loadingImageRequest = 0;
    public int loadingImageComplete = 0;
    public int loadingImageCurrent = 0;
    public bool loadingImageFlg = false;
    public bool loadingImagePackFlg = false;
    public bool loadingImageCheckFlg = false;
    public List<Media> loadingImageInfos;
    public Media currentLoadingImageInfo;
    /// <summary>
    /// Static hand-off between the worker thread in WinGetImageAsync and the main thread. The
    /// worker stores the stream and URI and raises the flag, and WinSaveImage consumes them. Being
    /// static, they are shared by every instance.
    /// </summary>
    public static bool isImageGetConnectionFinished;
    public static Stream loadingImageStream;
    public static string loadingImageUri;

    private HTTPRequest httpRequest;
    /// <summary>
    /// Captured in nextLoadImage, which runs from Update on the main thread, so failures on the
    /// worker can be posted back there.
    /// </summary>
    private SynchronizationContext mainThreadContext;

    public GameObject canvasError;

    public StudySceneData data;
    private string qJsonStr;
    /// <summary>
    /// Set when an error dialog is shown, so the periodic network and timeout checks show it only
    /// once.
    /// </summary>
    private bool displayNetworkErrorFlg = false;
    /// <summary>
    /// Update frames since the last progress. It drives the 60-frame network check and the
    /// 3600-frame timeout.
    /// </summary>
    private int frameCount;

    private bool reviewFlag;

    /// <summary>
    /// Static and shared by every instance. True selects the full-screen loading-scene mode and
    /// false the per-button mode; it is reset when either mode is left.
    /// </summary>
    public static bool isLoadingScene = false;
    public static bool imageDownloadFlg = false;

    void SetLoadingWidth(float f)
    {
        int w;
        int h;

        // The bar's full size is scaled by f. For example, f = 0.5 gives 740 × 70 in the loading
        // scene and 30 × 10 on a button.
        if (isLoadingScene)
        {
            w = 1480;
            h = 70;
        }
        else
        {
            w = 60;
            h = 10;
        }

        imageProgress.GetComponent<RectTransform>().sizeDelta = new Vector2(w * f, h);
    }

    void Start()
    {
        PlayerPrefs.SetString("PrevSceneName", SceneManager.GetActiveScene().name);
        if(!isLoadingScene){
            PlayerPrefs.Save();
        }

        GameObject obj = null;

        // レビューフラグのチェック
        obj = GameObject.Find("isReviewButton");

        // Without an isReviewButton object, reviewFlag keeps its default false and the regular
        // study data is used.
        if (obj){
            ReviewButtonData reviewButtonData = obj.GetComponent<ReviewButtonData>();
            reviewFlag = reviewButtonData.is_review_button;
        }

        GameObject objStudySceneData = null;
        if(reviewFlag){
            int reviewDataIndex = 0;
            // Uses the stored review index, creating it as 0 when absent. If no object exists for
            // that index, the index is reset to 0 and object 0 is used instead.
            if (PlayerPrefs.HasKey("ReviewDataIndex")){
                reviewDataIndex = PlayerPrefs.GetInt("ReviewDataIndex");
            }else{
                PlayerPrefs.SetInt("ReviewDataIndex", reviewDataIndex);
            }

            objStudySceneData = GameObject.Find(string.Format("ReviewStudyDataObject{0}", reviewDataIndex));

            if (objStudySceneData){
                StudySceneReviewData studySceneData = objStudySceneData.GetComponent<StudySceneReviewData>();
                // Either data component is serialized with JsonUtility so loadingImageStart can
                // read it through JsonNode. qJsonStr stays null if StudySceneData.Instance is
                // missing.
                qJsonStr = JsonUtility.ToJson (studySceneData);
            }else{
                PlayerPrefs.SetInt("ReviewDataIndex", 0);
                objStudySceneData = GameObject.Find(string.Format("ReviewStudyDataObject0"));
                StudySceneReviewData studySceneData = objStudySceneData.GetComponent<StudySceneReviewData>();
                qJsonStr = JsonUtility.ToJson (studySceneData);
            }
        }else{
            objStudySceneData = StudySceneData.Instance;
            if (objStudySceneData){
                StudySceneData studySceneData = objStudySceneData.GetComponent<StudySceneData>();
                qJsonStr = JsonUtility.ToJson (studySceneData);
            }
        }

        manager = FindObjectOfType<WorkbooksManager>();


        if (isLoadingScene)
        {
            Vector3 pos;

            pos = this.imageProgress.transform.position;
            pos.y = 0;
            this.imageProgress.transform.position = pos;

            pos = this.imageProgressBg.transform.position;
            pos.y = 0;
            this.imageProgressBg.transform.position = pos;

            pos = this.imageProgressText.transform.position;
            pos.y = -0.5f;
            this.imageProgressText.transform.position = pos;
            imageLoadingTitle.gameObject.SetActive(true);
            imageLoadingTitle2.gameObject.SetActive(false);
            imageProgress.gameObject.SetActive(true);
            imageProgressBg.gameObject.SetActive(true);
            imageProgressText.gameObject.SetActive(true);
        }

        loadingImageStart();
    }

    void Update()
    {
        // Once ids are ready, each frame checks whether the previous image has been saved (Current
        // ≤ Complete) and then either finishes or starts the next one. With Request = 3, images 0,
        // 1 and 2 start on the frames after each save, and the run ends when Complete reaches 3.
        if (loadingImageFlg)
        {
            if (loadingImageCurrent <= loadingImageComplete)
            {
                if (loadingImageCurrent >= loadingImageRequest)
                {
                    SetLoadingWidth(1);
                    if (!isLoadingScene)
                    {
                        SetLoadingProgressText(1f);
                    }
                    loadingImageFinish();
                }else{
                    // 勉強中のダウンロードボタンの時は、ダウンロードページのキューチェックをしない
                    if (!isLoadingScene)
                    {
                        // On a list button only the queue head starts images. The others reset
                        // frameCount, so waiting never counts toward the timeout.
                        if (manager.waitingImageDownloadList.Count > 0 && transform.name == manager.waitingImageDownloadList[0])
                        {
                            LoadingProgress(isLoadingScene);
                        }
                        else
                        {
                            frameCount = 0;
                        }
                    }
                    else
                    {
                        LoadingProgress(isLoadingScene);
                    }

                }
            }
            // Checked every frame outside the branch above, so a stream handed back by the worker
            // is saved on the next Update.
            if(isImageGetConnectionFinished)
            {
                WinSaveImage();
            }
        }

        // These checks run even before loadingImageFlg is set, so a stalled media request also
        // times out.
        checkNetWorkError();
        checkTimeout();
        frameCount++;
    }

    void LoadingProgress(bool isLoadingScene)
    {
        // Starts image n = Current, then shows Current / Request. The bar therefore counts images
        // already saved: with Request = 4 the starts show 0%, 25%, 50% and 75%, and finishing sets
        // 100%.
        nextLoadImage(loadingImageCurrent);
        var percentage = (float)loadingImageCurrent / (float)loadingImageRequest;
        SetLoadingWidth(percentage);
        if (!isLoadingScene)
        {
            SetLoadingProgressText(percentage);
        }
        loadingImageCurrent += 1;

        
    }


    void OnDestroy()
    {
        if (!isLoadingScene)
        {
            // Only an interrupted per-button download cleans up. The whole queue is emptied and
            // the files of this run's media are deleted.
            if (loadingImageFlg)
            {
                manager.waitingImageDownloadList = new List<string>();
                if(httpRequest != null) {
    				httpRequest.Abort();
    			}
                loadingImageDelete();
            }
        }
    }

    public void WelcomeScene() {
        //うまくmanagerへシーンチェンジ前に消せないため強制削除
        Destroy(GameObject.Find("WorkbooksManager"));

        // Leaving for the welcome scene ends loading-scene mode for every instance.
        isLoadingScene = false;
        // Before the scene change, this moves into the active scene the study data, the review
        // flag object, and the review data objects numbered from 0 up to the first missing index.
        if (StudySceneData.Instance)
        {
            SceneManager.MoveGameObjectToScene(StudySceneData.Instance, SceneManager.GetActiveScene());
        }

        var i_obj = GameObject.Find("isReviewButton");

        if (i_obj != null) {
            SceneManager.MoveGameObjectToScene(i_obj, SceneManager.GetActiveScene());
        }

        bool flg = true;
        int cnt = 0;

        while(flg)
        {
            var obj = GameObject.Find(string.Format("ReviewStudyDataObject{0}", cnt));

            if (!obj) { break; }

            SceneManager.MoveGameObjectToScene(obj, SceneManager.GetActiveScene());

            cnt++;
        }

        FadeManager.Instance.LoadScene("WelcomeScene", 0.25f);
    }

    //ローディング画像のキューを作る
    void loadingImageStart()
    {
        // InfoIds keeps each image id once, in order of first appearance across all questions.
        var InfoIds = new List<string>();
        var imageInfoFilePath = JaltaliaPath.ImageInfoPath() ?? "";

        var target = JsonNode.Parse (qJsonStr);
        List<string> imgPaths = new List<string>();

        foreach (var question in target["questions"])
        {
            if (question == null)
            {
                continue;
            }

            var id = "";
            var path = "";
            // qType decides where the main image id lives. A, B, C and their pairs use the
            // question's own image; E, F, G and their C variants use the first answer field. Other
            // types have no main image, but their explanation, footer and type-specific images are
            // still gathered below.
            var qType = question["type"].GetString();

            // 設問の画像
            if (qType == "A" || qType == "B" || qType == "C" || qType == "AB" || qType == "AC" || qType == "BC")
            {
                id = question["image"].GetString();
                if (!string.IsNullOrEmpty(id))
                {
                    path = imageInfoFilePath + id + ".json";
                    imgPaths.Add(path);

                    if (!InfoIds.Contains(id))
                    {
                        InfoIds.Add(id);
                    }

                }
            }
            else if(qType == "E" || qType == "F" || qType == "G" || qType == "EC" || qType == "FC" || qType == "GC")
            {
                id = question["answer_fields"][0]["image"].GetString();
                if (!string.IsNullOrEmpty(id))
                {
                    path = imageInfoFilePath + id;
                    imgPaths.Add(path);
                    if (!InfoIds.Contains(id))
                    {
                        InfoIds.Add(id);
                    }
                }
            }

            // 解説画像
            id = question["explanation_image"].GetString();
            // Every question type is checked for an explanation image and for footer images.
            if (!string.IsNullOrEmpty(id))
            {
                path = imageInfoFilePath + id;
                imgPaths.Add(path);
                if (!InfoIds.Contains(id))
                {
                    InfoIds.Add(id);
                }
            }

            // フッター画像
            var footerImages = question["footer_images"];
            foreach (var f_images in footerImages)
            {
                if (f_images == null)
                {
                    continue;
                }
                id = f_images["id"].GetString();
                if (!string.IsNullOrEmpty(id))
                {
                    path = imageInfoFilePath + id;
                    imgPaths.Add(path);
                    if (!InfoIds.Contains(id))
                    {
                        InfoIds.Add(id);
                    }
                }
            }

            // 解答群タイプGの画像
            if (qType == "G" || qType == "GC")
            {
                // For G types only answer fields of type G are read, and within them only panels
                // of type image. Other panels set id to null so they are skipped.
                var footerImage = question["answer_fields"];
                foreach (var images in footerImage)
                {
                    if (images["type"].GetString() == "G")
                    {
                        foreach (var panel in images["panels"])
                        {
                            if (panel["type"].GetString() == "image")
                            {
                                id = panel["data"].GetString();
                            }
                            else
                            {
                                id = null;
                            }
                            if (!string.IsNullOrEmpty(id))
                            {
                                path = imageInfoFilePath + id;
                                imgPaths.Add(path);
                                if (!InfoIds.Contains(id))
                                {
                                    InfoIds.Add(id);
                                }
                            }
                        }
                    }
                }
            }

            // タイプH
            if (qType == "H")
            {
                // Type H reads both the upper and lower layer lists of every answer field and
                // keeps entries of type image.
                var footerImageH = question["answer_fields"];
                foreach (var images in footerImageH)
                {
                    foreach (var upperLayer in images["upper"])
                    {
                        if (upperLayer["type"].GetString() == "image")
                        {
                            id = upperLayer["data"].GetString();
                            if (!string.IsNullOrEmpty(id))
                            {
                                path = imageInfoFilePath + id;
                                imgPaths.Add(path);
                                if (!InfoIds.Contains(id))
                                {
                                    InfoIds.Add(id);
                                }
                            }
                        }
                    }
                    foreach (var lowerLayer in images["lower"])
                    {
                        if (lowerLayer["type"].GetString() == "image")
                        {
                            id = lowerLayer["data"].GetString();
                            if (!string.IsNullOrEmpty(id))
                            {
                                path = imageInfoFilePath + id;
                                imgPaths.Add(path);
                                if (!InfoIds.Contains(id))
                                {
                                    InfoIds.Add(id);
                                }
                            }
                        }
                    }
                }
            }
        }


        // With no images all counters are 0, so the first Update finishes at once (0 ≥ 0) without
        // any request.
        if (InfoIds.Count == 0)
        {
            loadingImageFlg = true;
            loadingImageCurrent = 0;
            loadingImageComplete = 0;
            loadingImageRequest = 0;
        }
        else
        {
            GetImageInfo(InfoIds.ToArray());

        }
    }

    void GetImageInfo(string[] loadingImgIds)
    {
        var parameters = new string [1];
        var ids = new StringBuilder();

        // Builds one query string for all ids, passed as the single parameter of the media GET.
        // For example, ids a, b and c give ?ids=a&ids=b&ids=c.
        for (int i=0; i<loadingImgIds.Length; i++)
        {
            if (i == 0)
            {
                ids.Append("?ids=" + loadingImgIds[0]);
            }
            if (i != 0)
            {
                ids.Append("&ids=" + loadingImgIds[i]);
            }
        }
        parameters[0] = ids.ToString ();
        
        var accessToken = new AccessToken();

        accessToken.load();

		Api api = new Api (false);

        api.CallGet(ApiCode.MEDIA, "GET", parameters, OnMediaSuccess, OnMediaError, accessToken, null);
    }

    private void OnMediaSuccess(JsonNode node, string resText=null) {
        string imgInfoPath = JaltaliaPath.ImageInfoPath();

        if (!Directory.Exists(imgInfoPath))
        {
            Directory.CreateDirectory(imgInfoPath);
        }

        WorkbooksManager manager = FindObjectOfType<WorkbooksManager>();

        loadingImageInfos = new List<Media> ();

        // Each media entry is written back to JSON, kept as a Media object and saved as <id>.json
        // in the info folder. An id that resolves outside that folder throws IOException and stops
        // the loop.
        foreach (var media in node["media"])
        {
            var mediaJson = Json.Serialize(media.obj);

            Media mediaInfo = JsonUtility.FromJson<Media>(mediaJson);

            loadingImageInfos.Add(mediaInfo);

            string infoFilePath = imgInfoPath + mediaInfo.id + ".json";
            if (!IsInFolder(imgInfoPath, infoFilePath))
            {
                throw new IOException(infoFilePath);
            }
            File.WriteAllText(infoFilePath, mediaJson);
        }

        // Request counts the records returned, not the ids asked for, so the loop runs once per
        // returned record.
        loadingImageRequest = loadingImageInfos.Count;
        loadingImageFlg = true;
    }

    private void OnMediaError(string resText) {
        // A null response text gets the message that also asks for an internet connection. In the
        // loading scene OK returns to the welcome scene; elsewhere it only closes the dialog.
        // Nothing is shown if canvasError is unset.
        if (resText == null) {
            if(canvasError != null){
                if (isLoadingScene)
                {
                    canvasError.GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。\nインターネットに接続してください。", "OK", WelcomeScene);
                }
                else
                {
                    canvasError.GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。\nインターネットに接続してください。", "OK", null);
                }
            }
        } else {
            if(canvasError != null){
                if (isLoadingScene)
                {
                    canvasError.GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。", "OK", WelcomeScene);
                }
                else
                {
                    canvasError.GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。", "OK", null);
                }
            }
        }
    }

    public void loadingImageFinish()
    {
        loadingImageFlg = false;

        // The loading scene clears its own mode and moves on to the study scene. A list button
        // instead leaves the queue, switches its buttons to the downloaded state and destroys this
        // component's object.
        if (isLoadingScene)
        {
            isLoadingScene = false;
            FadeManager.Instance.LoadScene("StudyScene", 0.25f);
        }
        else
        {
            UpdateWaitingImageDownloadList();
            changeTermButtonImageDownloadButton();
            Destroy(gameObject);
        }


    }

    public async void nextLoadImage(int n)
    {
        // Records which media entry is downloading; WinSaveImage takes the file name from it.
        currentLoadingImageInfo = loadingImageInfos[n];
        loadingImageUri = currentLoadingImageInfo.url;
        mainThreadContext = SynchronizationContext.Current;

        // The request runs on a thread-pool task that is not awaited, so this returns at once and
        // Update keeps running. The result comes back through the static hand-off fields or
        // through PostDownloadFailed.
        Task.Run(() =>
		{
            return WinGetImageAsync();
		});
    }

    IEnumerator loadImage2()
    {
        // Downloads with UnityWebRequest while bypassing caches, and saves by the same naming rule
        // as WinSaveImage. Errors leave the queue and show the dialog.
        using (UnityWebRequest request = UnityWebRequest.Get(currentLoadingImageInfo.url))
        {
            // Response Header： Cache-Control
            request.SetRequestHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            // Request Header： リクエスト本文のキャッシュ対策
            request.SetRequestHeader("Pragma", "no-cache");
            // Response Header： リクエストレスポンスのキャッシュ有効期限をHTTPサーバ側から指定する
            request.SetRequestHeader("Expires", "0");
            yield return request.SendWebRequest();

            var tmpUrl = currentLoadingImageInfo.url;
            var fileEx = tmpUrl.Substring(tmpUrl.Length - 4, 4);

            if (request.isNetworkError || request.isHttpError)
            {
                UpdateWaitingImageDownloadList();
                canvasError.GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。\nインターネットに接続してください。","OK", WelcomeScene);
            }
            else
            {
                byte[] bytes = request.downloadHandler.data;
                string filePath = JaltaliaPath.ImagePath()+currentLoadingImageInfo.name;
                if (fileEx == ".dat")
                {
                    filePath = filePath.Substring(0, filePath.Length - 4) + ".dat";
                }
                if (!IsInFolder(JaltaliaPath.ImagePath(), filePath))
                {
                    UpdateWaitingImageDownloadList();
                    canvasError.GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。\nインターネットに接続してください。","OK", WelcomeScene);
                    yield break;
                }
                File.WriteAllBytes(filePath, bytes);
                loadingImageComplete += 1;
                frameCount = 0;
            }
        }
    }

    // キューのリストの中身を確かめて、
    // ローディング画像が終わった完了ボタンの画像ダウンロードを消す
    public void UpdateWaitingImageDownloadList()
    {
        if (manager.waitingImageDownloadList.Count > 0 && transform.name == manager.waitingImageDownloadList[0])
        {
            manager.waitingImageDownloadList.RemoveAt(0);
        }
    }

    /// <summary>
    /// BestHTTP callback that handles only the Processing state. Status 200 or 304 saves the data
    /// under the same naming rule; 404 counts as complete without a file, so the loop still moves
    /// on.
    /// </summary>
    void OnReadImageSuccess(HTTPRequest request, HTTPResponse response)
    {
        var url = request.Uri.ToString();
        var fileEx = url.Substring(url.Length - 4, 4);//ダウンロードするファイルの拡張子

        switch (request.State)
        {
            case HTTPRequestStates.Processing:
                if (response.StatusCode == 200 || response.StatusCode == 304)
                {
                    string filePath = JaltaliaPath.ImagePath()+currentLoadingImageInfo.name;
                    if (fileEx == ".dat")
                    {
                        filePath = filePath.Substring(0, filePath.Length - 4) + ".dat";
                    }
                    if (IsInFolder(JaltaliaPath.ImagePath(), filePath))
                    {
                        File.WriteAllBytes(filePath, response.Data);
                        loadingImageComplete += 1;
                    }
                }
                else if (response.StatusCode == 404)
                {
                    // The resource doesn't exists on the server
                    loadingImageComplete += 1;
                }
                break;
            default:
                break;
        }

        response.Dispose();
        request.Dispose();
    }

    // インターネット接続エラーのチェック
    // 変数が変わらない仕様なので(通信中のNONEになった時なども)、最大でも全ての画像DLが終わるまで
    // 1秒に1回チェックする
    void checkNetWorkError()
    {
        // Runs once every 60 frames. frameCount is reset after each saved image and while this
        // button waits in the queue, so the first frame after that checks again.
        if (frameCount % 60 == 0)
        {
            // internet disable
            if (Application.internetReachability == NetworkReachability.NotReachable && !displayNetworkErrorFlg)
            {
                // The dialog's OK returns to the welcome scene. displayNetworkErrorFlg keeps this
                // check and the timeout from showing the dialog again.
                imageDownloadFlg = false;
                displayNetworkErrorFlg = true;
                if (canvasError == null)
                {
                    canvasError = GameObject.Find("Canvas_CommonDialog");
                }
                canvasError.GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。\nインターネットに接続してください。","OK", WelcomeScene);
            }
        }
    }

    // ローディング画面が60秒以上終了しなかった際にエラー画面を表示してダウンロードを中断する
    void checkTimeout()
    {
        // frameCount restarts after each saved image and while the button waits in the queue. This
        // therefore fires after 3600 Update frames without progress, not 3600 frames in total.
        if (frameCount >= 3600 && !displayNetworkErrorFlg)
        {
            imageDownloadFlg = false;
            displayNetworkErrorFlg = true;
            if (canvasError == null)
            {
                canvasError = GameObject.Find("Canvas_CommonDialog");
            }
            canvasError.GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。\nインターネットに接続してください。", "OK", WelcomeScene);
        }
    }

    // ロードが終わったら、左テキストの右の下矢印のイメージダウンロードボタンを
    // 教材ジャンルにダウンロード済マークを表示する黒背景ボタンに変化させる
    void changeTermButtonImageDownloadButton()
    {
        // Expects this object to sit under a TermButton button with imageDownloadButton and
        // imageProgressText children. It removes that button's click listeners, re-enables the
        // download button, sets its existence flags and destroys the percentage text.
        var parentObj = gameObject.transform.parent.gameObject;
        parentObj.GetComponent<Button>().onClick.RemoveAllListeners();
        var imageDownloadButtonObj = parentObj.transform.Find("imageDownloadButton").gameObject;
        imageDownloadFlg = false;
        imageDownloadButtonObj.GetComponent<Button>().interactable = true;
        TermButton termButton = parentObj.GetComponent<TermButton>();
        termButton.fileExistFlg = true;
        termButton.imageInfoExistFlg = true;
        Destroy(parentObj.transform.Find("imageProgressText").gameObject);
    }

    private void loadingImageDelete()
    {
        loadingImageFlg = false;
        // Deletes the image file of each media record from this run that exists inside the image
        // folder.
        foreach(Media loadingImage in loadingImageInfos) {
            string path = JaltaliaPath.ImagePath()+loadingImage.name;
            if (IsInFolder(JaltaliaPath.ImagePath(), path) && File.Exists(path)) {
                File.Delete(path);
            }
        }
    }

    private static bool IsInFolder(string baseDir, string filePath)
    {
        // Appending _ and taking the directory makes the root the folder itself when baseDir ends
        // with a separator. For example, /data/img/ gives /data/img, and /data/img/../x.png
        // resolves to /data/x.png, which lacks the /data/img/ prefix and fails. Without a trailing
        // separator the root is baseDir's parent. The comparison is ordinal, so it is
        // case-sensitive.
        string root = Path.GetDirectoryName(Path.GetFullPath((baseDir ?? "") + "_"));
        string full = Path.GetFullPath(filePath);
        return full.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
    }

    private void SetLoadingProgressText(float f)
    {
        var parentObj = gameObject.transform.parent.gameObject;

        if (parentObj != null)
        {
            var textA = parentObj.transform.Find("imageProgressText").gameObject;
            // Math.Round rounds halves to even, so 1/3 shows 33% and 0.125 shows 12%.
            textA.GetComponent<Text>().text = Math.Round(f * 100).ToString() + "%";
        }



    }

    /// <summary>
    /// HttpWebRequest variant of the hand-off. A 200 or 304 stores the stream for WinSaveImage; any
    /// other status reads the body and reports failure directly, on whatever thread calls this.
    /// </summary>
    void OnWinImageGetConnection(HttpWebRequest request, HttpWebResponse response, string uri)
    {
        loadingImageStream = response.GetResponseStream();
        loadingImageUri = response.ResponseUri.ToString();
        var statusCode = (int)response.StatusCode;
        if (statusCode == 200 || statusCode == 304)
        {
            isImageGetConnectionFinished = true;
        }
        else
        {
            StreamReader reader = new StreamReader(response.GetResponseStream(), new UTF8Encoding(false));
            var responseText = reader.ReadToEnd();
            reader.Close();
            WinImageDownloadFailed(statusCode, responseText);
        }
    }

    async Task WinGetImageAsync()
    {
        var proxy = WebRequest.GetSystemWebProxy ();
        var httpClientHandler = new HttpClientHandler { Proxy = proxy };

        using (var client = new HttpClient(httpClientHandler))
        {
            try
            {
                // Runs off the main thread. The failure path below posts its Unity calls back to
                // the main thread.
                var response = await client.GetAsync(new Uri(loadingImageUri));

                // Only 200 is accepted, and the stream is stored before the flag is raised. Any
                // other status, including 304, is reported as a failure with its body text, or
                // with a fixed text when the body is empty.
                if ((int)response.StatusCode == 200)
                {
                    loadingImageStream = await response.Content.ReadAsStreamAsync();
                    isImageGetConnectionFinished = true;
                }else{
                    if (string.IsNullOrEmpty(await response.Content.ReadAsStringAsync()))
                    {
                        PostDownloadFailed((int)response.StatusCode, "空のレスポンステキスト");
                    }else{
                        PostDownloadFailed((int)response.StatusCode, await response.Content.ReadAsStringAsync());
                    }
                }

            }
            catch (WebException webex){
                // A protocol error reports the response's HTTP status. Other web errors report the
                // WebExceptionStatus value as the code, and any other exception reports the fixed
                // code 444444 with its message.
                if (webex.Status == WebExceptionStatus.ProtocolError)
                {
                    PostDownloadFailed((int)((HttpWebResponse)webex.Response).StatusCode,((HttpWebResponse)webex.Response).StatusDescription.ToString());
                }else{
                    PostDownloadFailed((int)webex.Status, webex.Message);
                }
            }
            catch (Exception e){
                PostDownloadFailed(444444, e.Message);
            }
        }
    }

    private void PostDownloadFailed(int statusCode, string res)
    {
        // Posts to the main-thread context captured in nextLoadImage, because
        // WinImageDownloadFailed touches Unity objects.
        mainThreadContext.Post(_ => WinImageDownloadFailed(statusCode, res), null);
    }

    public void WinImageDownloadFailed(int statusCode, string res)
    {
        // Marks the error as shown, removes this instance from the queue head and opens the dialog
        // whose OK returns to the welcome scene. The status code and text are not displayed.
        imageDownloadFlg = false;
        displayNetworkErrorFlg = true;
        if (canvasError == null)
        {
            canvasError = GameObject.Find("Canvas_CommonDialog");
        }
        UpdateWaitingImageDownloadList();
        canvasError.GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。\nインターネットに接続してください。", "OK", WelcomeScene);
    }

    void WinSaveImage()
    {
        if (currentLoadingImageInfo != null){

            string filePath = JaltaliaPath.ImagePath()+currentLoadingImageInfo.name;

            string url = loadingImageUri;

            var fileEx = url.Substring(url.Length - 4, 4);

            // When the URL ends in .dat, the last four characters of the saved name are replaced
            // with .dat. For example, a name of a.png with a .dat URL saves as a.dat.
            if (fileEx == ".dat")
            {
                filePath = filePath.Substring(0, filePath.Length - 4) + ".dat";
            }


            try{

                if (!IsInFolder(JaltaliaPath.ImagePath(), filePath))
                {
                    throw new IOException(filePath);
                }

                MemoryStream memoryStream = new MemoryStream();
                loadingImageStream.CopyTo(memoryStream);

                byte[] data  = memoryStream.ToArray();
                File.WriteAllBytes(filePath, data);
                // Clearing the hand-off fields stops Update from saving again. Raising Complete
                // lets the next image start, and resetting frameCount restarts the timeout.
                isImageGetConnectionFinished = false;
                loadingImageStream = null;
                loadingImageUri = null;
                loadingImageComplete += 1;
                frameCount = 0;

            }catch{
                imageDownloadFlg = false;
                displayNetworkErrorFlg = true;
                if (canvasError == null)
                {
                    canvasError = GameObject.Find("Canvas_CommonDialog");
                }
                canvasError.GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。\nもう一度ダウンロードをやり直してください。", "OK", WelcomeScene);
            }
        }
    }

}
}
