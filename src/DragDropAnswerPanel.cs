/*
 * Builds and runs the answer screen for drag-and-drop questions of type "G" and "GC". The screen
 * has a background image with drop zones laid over it (real ones and dummy ones), a footer strip
 * of draggable panels, and a judgement icon and model-answer marker for each zone. On each enable,
 * OnEnable resolves the footer for the question type and fills its texts. SetDragDropAnswerArea
 * then clears old objects, loads the background, computes the scale factor compPercentage, creates
 * every prefab and rebuilds the user's placements from the Manager's index lists. Nearly all data
 * lives in the shared Manager; this component only keeps the GameObjects it created, in arrays
 * indexed like the Manager's lists. Update sets the judgement icons once per judgement, the reset
 * button clears the answers and saves, and OnDisable destroys the placed drag panels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using Jaltalia;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// Expects its own children to include the paths searched in OnEnable and SetDragDropAnswerArea,
/// such as Footer, the question Text and DropAnswerImagePanel/DropAnswerImage. When a path is
/// absent, transform.Find returns null and the following .gameObject throws a
/// NullReferenceException.
/// </summary>
public class DragDropAnswerPanel : MonoBehaviour
{
    /// <summary>
    /// Shared source for the question type, all counts, the per-question id arrays, the user's
    /// answer lists and the judgement results. It is looked up once in Awake and read by almost
    /// every method here.
    /// </summary>
    Manager manager;
    /// <summary>
    /// Canvas that holds the footer used by "GC" questions. It is resolved by name in DNDStart, so
    /// it must exist in the scene before the first enable.
    /// </summary>
    GameObject DNDfooterCanvas;

    // 色
    private Color32 white_color = new Color32(255, 255, 255, 255);
    /// <summary>
    /// Turns "#RRGGBB" strings into Colors. It is used for the two drop-zone background colors set
    /// in Awake and for the model answer text color.
    /// </summary>
    private ColorCodeConverter colorCodeConverter;
    // Gameobjectの呼び出し名
    private string dragPanelPrefabName = "DragPanel";
    /// <summary>
    /// These names are handed to controller.CreateGameObject. The image variant is chosen over
    /// DragPanel whenever the drag item's DragImageIds entry is non-empty.
    /// </summary>
    private string dragImagePanelPrefabName = "DragImagePanel";
    private string dropPanelPrefabName = "DropPanel";
    private string dummyDropPanelPrefabName = "DummyDropPanel";
    private string dragDropJudgeImagePrefabName = "DragDropJudgeImage";
    private string dragDropModelAnswerTextPrefabName = "DropModelAnswerText";
    private string dragDropModelAnswerImagePrefabName = "DragDropModelAnswerImagePanel";
    // Gameobject
    private GameObject dragParent = null;
    /// <summary>
    /// The background image object. Every drop zone, dummy zone, judge icon and model answer marker
    /// is created as its child, so all their anchored positions are relative to it.
    /// </summary>
    private GameObject dropParent = null;
    private Transform childObject = null;
    // ドロップ可能な灰色
    private Color dropPanelActiveColor;
    // ドロップ不可能な灰色
    private Color dropPanelNoActiveColor;
    // ドラッグオブジェクトのゲームオブジェクトを格納する配列
    private GameObject[] dragObjects = null;
    // ドロップパネルのゲームオブジェクトを格納する配列
    private GameObject[] dropObjects = null;
    // ダミードロップパネル
    private GameObject[] dummyDropObjects = null;
    // ドロップパネルに付随する正誤ボタンのイメージを格納する配列
    private GameObject[] dragDropJudgeImages = null;
    // ダミー正誤ボタンのイメージ
    private GameObject[] dummyDragDropJudgeImages = null;
    // ドロップパネルに付随する正解表示を格納する配列
    private GameObject[] modelAnswerTexts = null;
    // ドロップパネルに付随する正解表示画像を格納する配列
    private GameObject[] modelAnswerImages = null;
    // ドラッグパネルの親Transform
    private Transform dragParentTransform = null;
    // ドロップパネルの親Transform
    private Transform dropParentTransform = null;
    // 液晶部分に表示するボタン
    private GameObject modelAnswerModalButton = null;
    // フッター部分
    private GameObject footer = null;
    // 描画倍率(比率)
    private float compPercentage = 0;
    // 画像用のドラッグパネルのデフォルト画像のパス
    private string dragDefaultImagePath = null;

    //解答が開いたとき、一度だけ
    bool isOnceCalled = false;

    /// <summary>
    /// Supplies object creation, image sizing, sorting and popup helpers. Like the Manager, it is
    /// found once in Awake.
    /// </summary>
    Controller controller;
    // 解答表示（矢印画像）
    GameObject contactColumnPopupButton;

    /// <summary>
    /// Width of the area that the background image is fitted into. DefaultImageAspectRatioFit sets
    /// it to a different fixed size for "G" and for "GC".
    /// </summary>
    float displayAreaWidth;
    float displayAreaHeight;
    /// <summary>
    /// Result of controller.IsFixedWidth for the fitted layout. It decides whether compPercentage
    /// is taken from the height ratio or from the width ratio.
    /// </summary>
    bool isFixedWidth;

    /// <summary>
    /// Size given to dropParent's sizeDelta. Dividing one of its axes by the source image size
    /// gives compPercentage.
    /// </summary>
    Vector2 skillImageGameObjectDelta;


    //リセットボタン
    GameObject resetButton;
    //ルーペボタン管理配列
    GameObject[] loupes;
    //フッター画像モーダル
    GameObject skillFooterImageModal;
    /// <summary>
    /// The scroll strip of drag panels inside the footer. It is hidden after judgement, and
    /// LoupeClickProcess moves it along z.
    /// </summary>
    GameObject dragDropFooter;

    //スキル画像位置登録実行中の有無
    bool isStart;

    /// <summary>
    /// Lookups and color parsing happen here once, before any OnEnable. Every later method assumes
    /// manager and controller are already set.
    /// </summary>
    void Awake()
    {
        manager = FindObjectOfType<Manager>();

        colorCodeConverter = new ColorCodeConverter();
        // Zones that contain at least one drag panel get this color; ChangePanelColor switches
        // between the two colors.
        dropPanelActiveColor = colorCodeConverter.GetColor("#F5F6FA");
        dropPanelNoActiveColor = colorCodeConverter.GetColor("#FFF2DD");

        controller = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// One-time scene lookups, deferred to the first OnEnable rather than done in Awake.
    /// GameObject.Find returns null for a missing or inactive object, so the .transform on the next
    /// line would then throw.
    /// </summary>
    void DNDStart()
    {
        var footerCanvas = GameObject.Find("FooterPopupCanvas");
        DNDfooterCanvas = GameObject.Find("DNDFooterCanvas");
        skillFooterImageModal = footerCanvas.transform.Find("SkillFooterImageModal").gameObject;
        // Once this flag is set, later enables skip these lookups and reuse the cached objects.
        isStart = true;
    }

    void OnEnable()
    {
        if (!isStart)
        {
            DNDStart();
        }

        // CurrentQuestionIndex counts from 1, while the per-question arrays and result
        // dictionaries are indexed from 0. For example, question 3 reads entry 2.
        int currentIndex = manager.CurrentQuestionIndex - 1;
        


        // For "G" the footer is a child of this panel. For "GC" it is found under the separate
        // DNDFooterCanvas. Both branches then take the same child names.
        if (manager.QuestionType == "G")
        {
            footer = transform.Find("Footer").gameObject;

            dragDropFooter = footer.transform.Find("DragDropFooter").gameObject;

            resetButton = footer.transform.Find("DragDropDefaultButton").gameObject;
            
            // The listener list is cleared before ResetButtonProcess is added because OnEnable
            // runs on every open. Without the clear, each reopen would add another listener, and
            // one click would reset and save several times.
            Button resetButtonButton = resetButton.GetComponent<Button>();

            Text questionText = transform.Find("AnswerPanel/Panel/Text").GetComponent<Text>();
            questionText.text = SentenceController.sentence.DisplayAnswerText;

            // リセットボタンのイベント処理のリセット
            resetButtonButton.onClick.RemoveAllListeners();
            // リセットボタンのイベント処理を追加
            resetButtonButton.onClick.AddListener(ResetButtonProcess);
        }
        else if (manager.QuestionType == "GC")
        {
            footer = DNDfooterCanvas.transform.Find("MultiDragDropFooter").gameObject;

            dragDropFooter = footer.transform.Find("DragDropFooter").gameObject;

            resetButton = footer.transform.Find("DragDropDefaultButton").gameObject;
            
            Button resetButtonButton = resetButton.GetComponent<Button>();

            Text questionText = transform.Find("Panel/Text").GetComponent<Text>();
            questionText.text = SentenceController.sentence.DisplayAnswerText;

            // リセットボタンのイベント処理のリセット
            resetButtonButton.onClick.RemoveAllListeners();
            // リセットボタンのイベント処理を追加
            resetButtonButton.onClick.AddListener(ResetButtonProcess);
        }

        // The footer chosen above must be set before this point; the model answer button, its
        // label and the popup button are all looked up under it.
        modelAnswerModalButton = footer.transform.Find("ModelAnswerModalButton").gameObject;
        //模範解答テキスト
        var modelAnswerModalButtonText = modelAnswerModalButton.transform.Find("Text (TMP)").GetComponent<TMP_Text>();
        modelAnswerModalButtonText.text = SentenceController.sentence.ModelAnswerModalButtonText;
        
        contactColumnPopupButton = footer.transform.Find("ContactColumnPopupButton").gameObject;

        // Everything about the drop area is built inside this call, including compPercentage,
        // which the positions of all zone objects depend on.
        if (manager.QuestionType == "G" || manager.QuestionType == "GC")
        {
            SetDragDropAnswerArea();
        }

        //テキスト解説が存在する場合はポップアップ表示する、ない場合は非表示にする
        if(manager.QuestionTextModalFlag)
        {
            // In this mode the popup button is shown only when the current question's message
            // content is non-empty. Otherwise controller.PopUpButtonDisplay receives the title and
            // message and handles the button.
            if (!string.IsNullOrEmpty(manager.ContactColumnPopupMessage[currentIndex].content))
            {
                contactColumnPopupButton.SetActive(true);
            }
            else
            {
                contactColumnPopupButton.SetActive(false);
            }
        }
        else//テキストコード用
        {
            string title = manager.ContactColumnPopupTitle[currentIndex];
            string message = manager.ContactColumnPopupMessage[currentIndex].content;
            controller.PopUpButtonDisplay(contactColumnPopupButton, title, message);
        }


        // 正誤判定がされた場合、解答画面の内容に合わせてパネルを更新する
        if (manager.JudgeStatus)
        {
            // judge_noが1つでもあったら模範解答のリンクを非表示にする
            if (manager.NoJudgeFlag)
            {
                // When NoJudgeFlag is set, the model answer button stays hidden after judgement.
                // It is shown only when every answer was judged.
                modelAnswerModalButton.SetActive(false);
            }
            else
            {
                modelAnswerModalButton.SetActive(true);
            }
            // フッター側のパネルを見えなくする
            footer.transform.Find("DragDropFooter").gameObject.SetActive(false);
            // After judgement, the drag strip and the reset button are hidden so that placements
            // can no longer change. The drop zones keep showing the user's answer.
            footer.transform.Find("DragDropDefaultButton").gameObject.SetActive(false);
        }
        
        // Runs last, because it reads the footer resolved above.
        DisplayFooterImage();
    }

    // フッター画像の表示
    void DisplayFooterImage()
    {
        // Shows the first footer image of the current question as a thumbnail. It does this only
        // when FooterImageCount is positive, the id maps to a non-empty URL and the file exists;
        // in every other case the whole FooterPanel is hidden.
        int currentIndex = manager.CurrentQuestionIndex - 1;

        GameObject footerPanel = footer.transform.Find("FooterPanel").gameObject;
        GameObject footerCaption = footerPanel.transform.Find("FooterCaption").gameObject;
        GameObject tmp_FooterCaption = footerPanel.transform.Find("TMP_FooterCaption").gameObject;

        GameObject thumbnail = footerPanel.transform.Find("ImagePanel/Thumbnail").gameObject;
        LoadImageHandler thumbnailLoadImage = thumbnail.GetComponent<LoadImageHandler>();
        // Init runs before any Add so that a thumbnail from an earlier question does not carry
        // over.
        thumbnailLoadImage.Init();

        if (manager.FooterImageCount > 0)
        {
            controller.FooterImagePositionMove
            (footerPanel, 459f, -56.5f, 175.5f, -56.5f);

            // The caption always comes from index 0 of FooterImageCaptions. The plain
            // footerCaption is hidden in favor of the TMP version.
            tmp_FooterCaption.GetComponent<TMP_Text>().text = manager.FooterImageCaptions [0];
            footerCaption.SetActive(false);

            string fileId = manager.FooterImageIds[currentIndex][0];
            // This three-part check (id non-empty, key present, URL non-empty) followed by
            // ImageReader.Exists is repeated for every image in this class. Failing any part
            // deactivates the image instead of throwing.
            if (!string.IsNullOrEmpty(fileId) && manager.AllImageUrls.ContainsKey(fileId) && !string.IsNullOrEmpty(manager.AllImageUrls[fileId]))
            {
                string thumbnailPath = JaltaliaPath.ImagePath() + manager.AllImageUrls[fileId];
                if (ImageReader.Exists(thumbnailPath))
                {
                    thumbnailLoadImage.Add(thumbnailPath);
                    thumbnailLoadImage.Active(true);
                    thumbnailLoadImage.Loading();
                    footerPanel.SetActive(true);
                }
                else
                {
                    thumbnailLoadImage.Active(false);
                    footerPanel.SetActive(false);
                }
            }
            else
            {
                thumbnailLoadImage.Active(false);
                footerPanel.SetActive(false);
            }
        }
        else
        {
            footerPanel.SetActive(false);
        }

    }
    
    /// <summary>
    /// フッターのドラッグパネルを破棄する
    /// </summary>
    public void DestroyDragPanelPrefabToFooter()
    {
        //フッターパネル初期化
        // ドラッグパネルを破棄
        
        if (!manager.IsDraggedMultipleTimes)
        {
            // Object.Destroy only takes effect at the end of the frame, so childCount does not
            // shrink while this loop runs and every child is visited. Only children tagged
            // DragObject are removed.
            for (int i = 0; i < dragParentTransform.childCount; i++)
            {
                Transform t = dragParentTransform.GetChild(i);

                if (t.tag == "DragObject")
                {
                    Destroy(t.gameObject);
                }
                t = null;
            }
        }
    }

    /// <summary>
    /// ドロップ済みになったパネルをフッターから破棄する
    /// </summary>
    public void DestroyAlreadyDroppedPanel()
    {
        // Removes from the footer every drag panel that already sits in some zone, so each item is
        // offered only once. Each index stored in AnswerDropPanelIndexList is a drag panel index,
        // not a zone index.
        for (int i = 0; i < manager.DragDropAnswerCount; i++)
        {
            for (int j = 0; j < manager.AnswerDropPanelIndexList[i].Count; j++)
            {
                int answerDropPanelIndex = manager.AnswerDropPanelIndexList[i][j];
                Destroy(dragObjects[answerDropPanelIndex]);
                // The slot is set to null so that later code sees the item as no longer in the
                // footer.
                dragObjects[answerDropPanelIndex] = null;
            }
        }

        // Dummy zones are handled the same way: a panel dropped on a dummy zone also leaves the
        // footer.
        for (int i = 0; i < manager.DummyDragDropAnswerCount; i++)
        {
            for (int j = 0; j < manager.AnswerDummyDropPanelIndexList[i].Count; j++)
            {
                int dummyIndex = manager.AnswerDummyDropPanelIndexList[i][j];
                Destroy(dragObjects[dummyIndex]);
                dragObjects[dummyIndex] = null;
            }
        }
    }

    /// <summary>
    /// ドラッグパネルのプレハブを生成する（フッター）
    /// </summary>
    public void CreateDragPanelPrefabToFooter(int dragPanelIndex)
    {
        // Creates the footer copy of drag item dragPanelIndex and stores it in dragObjects at the
        // same index. The prefab type depends only on whether an image id exists; the text or
        // image content is chosen further down.
        int currentIndex = manager.CurrentQuestionIndex - 1;

        GameObject dragPanel = null;

        string fileId = manager.DragImageIds[currentIndex][dragPanelIndex];
        if (!string.IsNullOrEmpty(fileId)) { dragPanel = controller.CreateGameObject(dragParent.transform, dragImagePanelPrefabName, false); }
        else { dragPanel = controller.CreateGameObject(dragParent.transform, dragPanelPrefabName, false); }

        // The name carries the 1-based item number. LoupeClickProcess parses it back: "DragPanel3"
        // stands for index 2.
        dragPanel.transform.name = string.Format("DragPanel{0}", dragPanelIndex + 1);

        var img = dragPanel.transform.Find("Image").gameObject;
        LoadImageHandler dragPanelImageLoad = img.GetComponent<LoadImageHandler>();
        dragPanelImageLoad.Init();

        // Loupeボタンのイベント処理を追加
        loupes[dragPanelIndex] = dragPanelImageLoad.gameObject.transform.Find("Loupe").gameObject;
        // The lambda captures this call's dragPanelIndex, so each loupe opens its own item. Each
        // call creates a new panel, so listeners never pile up on the same button.
        loupes[dragPanelIndex].GetComponent<Button>().onClick.AddListener(() => LoupeClickProcess(dragPanelIndex));

        GameObject text = dragPanel.transform.Find("Text").gameObject;
        TMP_Text tmp_dragPanelText = text.GetComponentInChildren<TMP_Text>();
        tmp_dragPanelText.enabled = true;

        // When an id exists but has no usable URL, the image prefab was still chosen, yet the text
        // is not shown. Such a panel ends up with neither text nor image.
        if (!string.IsNullOrEmpty(fileId) && manager.AllImageUrls.ContainsKey(fileId) && !string.IsNullOrEmpty(manager.AllImageUrls[fileId]))
        {
            text.SetActive(false);
            string thumbnailPath = JaltaliaPath.ImagePath() + manager.AllImageUrls[fileId];
            if (ImageReader.Exists(thumbnailPath))
            {
                dragPanelImageLoad.Add(thumbnailPath);
                dragPanelImageLoad.Active(true);
                dragPanelImageLoad.Loading();
            }
            else
            {
                dragPanelImageLoad.Active(false);
            }
        }
        else
        {
            text.SetActive(true);
            // Captions are indexed only by the drag panel index, not by question.
            tmp_dragPanelText.text = manager.DragObjCaption[dragPanelIndex];
            dragPanelImageLoad.Active(false);
        }

        dragObjects[dragPanelIndex] = dragPanel;
    }
    /// <summary>
    /// 模範解答タイプ（ドラッグ＆ドロップ）のモデルアンサー画像プレハブをスキル画像上に生成する
    /// </summary>
    /// <param name="answerIndex"></param>
    void CreateModelAnswerImagePrefabOnSkillImage(int answerIndex)
    {
        GameObject modelAnswerImage = null;

        // Created hidden, at the zone's stored position multiplied by compPercentage, with Y
        // negated. It therefore depends on DefaultImageAspectRatioFit having run first.
        modelAnswerImage = controller.CreateGameObject(dropParent.transform, dragDropModelAnswerImagePrefabName, false);

        modelAnswerImage.transform.name = string.Format("DragDropModelAnswerImage{0}", answerIndex + 1);
        modelAnswerImages[answerIndex] = modelAnswerImage;
        modelAnswerImages[answerIndex].SetActive(false);
        modelAnswerImages[answerIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(manager.DropPanelTransformX[answerIndex] * compPercentage, -(manager.DropPanelTransformY[answerIndex] * compPercentage));
    }

    /// <summary>
    /// ドラッグパネルのプレハブをドロップパネルに生成する
    /// </summary>
    public void CreateDragPanelPrefabToDropPanel(int dropAnswerIndex)
    { 
        // Rebuilds the panels shown inside zone dropAnswerIndex from the Manager's answer list. It
        // first removes the DragObject children created earlier, so calling it twice does not
        // duplicate panels.
        int currentIndex = manager.CurrentQuestionIndex - 1;

        GameObject dropPanel = null;
        bool isImagePanel = false;

        for (int i = 0; i < dropObjects[dropAnswerIndex].transform.childCount; i++)
        {
            Transform t = dropObjects[dropAnswerIndex].transform.GetChild(i);

            if (t.tag == "DragObject")
            {
                Destroy(t.gameObject);
            }
            t = null;
        }

        // One copy is made for each stored drag index, in list order. These copies are separate
        // from the footer panels and are named DragPanelN after the dragged item.
        for (int i = 0; i < manager.AnswerDropPanelIndexList[dropAnswerIndex].Count; i++)
        {
            int droppedDragPanelIndex = manager.AnswerDropPanelIndexList[dropAnswerIndex][i];

            if (!string.IsNullOrEmpty(manager.DragImageIds[currentIndex][droppedDragPanelIndex])) { isImagePanel = true; }
            else { isImagePanel = false;  }

            if (isImagePanel) { dropPanel = controller.CreateGameObject(dropObjects[dropAnswerIndex].transform, dragImagePanelPrefabName, false); }
            else { dropPanel = controller.CreateGameObject(dropObjects[dropAnswerIndex].transform, dragPanelPrefabName, false); }

             dropPanel.transform.name = string.Format("DragPanel{0}", droppedDragPanelIndex + 1);

            Transform dropedImg = dropPanel.transform.Find("Image");
            Transform dropPanelText = dropPanel.transform.Find("Text");

            LoadImageHandler dropPanelImageLoad = dropedImg.GetComponent<LoadImageHandler>();
            dropPanelImageLoad.enabled = true;
            
            AspectRatioFitter aspectRatio = dropedImg.GetComponent<AspectRatioFitter>();
            aspectRatio.enabled = true;

            TMP_Text tmp_dropPanelText = dropPanelText.GetComponent<TMP_Text>();
            tmp_dropPanelText.enabled = true;

            // Copies placed in a zone have their loupe hidden; only footer panels offer the
            // enlarge button.
            if (isImagePanel) { dropedImg.Find("Loupe").gameObject.SetActive(false); }

            SetDragPanelImageSprite(droppedDragPanelIndex, dropPanelImageLoad, aspectRatio, tmp_dropPanelText, isImagePanel);
        }
    }

    /// <summary>
    /// Fills one placed copy. For an image item it shows the image and hides the text, loading the
    /// file only if the usual id, URL and file checks pass. For a text item it hides the image and
    /// shows the caption. The aspect parameter is not read inside this method.
    /// </summary>
    void SetDragPanelImageSprite(int droppedDragPanelIndex, LoadImageHandler img, AspectRatioFitter aspect, TMP_Text text, bool isImagePanel = false)
    {
        int currentIndex = manager.CurrentQuestionIndex - 1;
        string fileId = manager.DragImageIds[currentIndex][droppedDragPanelIndex];

        // Init clears the handler before any new path is added.
        img.Init();

        if (isImagePanel)
        {
            img.gameObject.SetActive(true);
            text.gameObject.SetActive(false);
            if (!string.IsNullOrEmpty(fileId) && manager.AllImageUrls.ContainsKey(fileId) && !string.IsNullOrEmpty(manager.AllImageUrls[fileId]))
            {
                string thumbnailPath = JaltaliaPath.ImagePath() + manager.AllImageUrls[fileId];
                if (ImageReader.Exists(thumbnailPath))
                {
                    img.Add(thumbnailPath);
                    img.Active(true);
                    img.Loading();
                }
                else
                {
                    img.Active(false);
                }
            }
            else
            {
                img.Active(false);
            }
        }
        else
        {
            img.Active(false);
            text.gameObject.SetActive(true);
            text.text = manager.DragObjCaption[droppedDragPanelIndex];
        }
    }

    /// <summary>
    /// 画像アスペクト比
    /// </summary>
    /// <param name="imagePath">画像パス</param>
    float DragDropImageAspect(string imagePath)
    {
        // Returns width divided by height from the file's size. A zero height gives Infinity or
        // NaN under float division rather than an exception.
        Vector2 fileSize = ImageReader.getSize(imagePath);
        float height = fileSize.y;
        float width = fileSize.x;

        return width / height;
    }

    /// <summary>
    /// ドラッグパネルのプレハブをダミードロップパネルに生成する
    /// </summary>
    public void CreateDragPanelPrefabToDummyDropPanel(int dropAnswerIndex)
    {
        // Same rebuild as CreateDragPanelPrefabToDropPanel, but it reads
        // AnswerDummyDropPanelIndexList and places the copies in dummy zone dropAnswerIndex.
        GameObject dropPanel = null;
        bool isImagePanel = false;

        for (int i = 0; i < dummyDropObjects[dropAnswerIndex].transform.childCount; i++)
        {
            Transform t = dummyDropObjects[dropAnswerIndex].transform.GetChild(i);

            if (t.tag == "DragObject")
            {
                Destroy(t.gameObject);
            }
            t = null;
        }

        int currentIndex = manager.CurrentQuestionIndex - 1;

        for (int i = 0; i < manager.AnswerDummyDropPanelIndexList[dropAnswerIndex].Count; i++)
        {
            int droppedDragPanelIndex = manager.AnswerDummyDropPanelIndexList[dropAnswerIndex][i];

            //画像が設定されている場合、画像パネルを生成
            if (!string.IsNullOrEmpty(manager.DragImageIds[currentIndex][droppedDragPanelIndex])) { isImagePanel = true; }
            else { isImagePanel = false; }

            if (isImagePanel) { dropPanel = controller.CreateGameObject(dummyDropObjects[dropAnswerIndex].transform, dragImagePanelPrefabName, false); }
            else { dropPanel = controller.CreateGameObject(dummyDropObjects[dropAnswerIndex].transform, dragPanelPrefabName, false); }

            dropPanel.transform.name = string.Format("DragPanel{0}", droppedDragPanelIndex + 1);
            Transform dropedImg = dropPanel.transform.Find("Image");
            Transform dropPanelText = dropPanel.transform.Find("Text");

            LoadImageHandler dropPanelImageLoad = dropedImg.GetComponent<LoadImageHandler>();
            dropPanelImageLoad.enabled = true;

            AspectRatioFitter aspectRatio = dropedImg.GetComponent<AspectRatioFitter>();
            aspectRatio.enabled = true;

            TMP_Text tmp_dropPanelText = dropPanelText.GetComponent<TMP_Text>();
            tmp_dropPanelText.enabled = true;

            if (isImagePanel) { dropedImg.Find("Loupe").gameObject.SetActive(false); }

            SetDragPanelImageSprite(droppedDragPanelIndex, dropPanelImageLoad, aspectRatio, tmp_dropPanelText, isImagePanel);
        }
    }

    /// <summary>
    /// 設問文に表示するイメージのアスペクト比から比率を計算する（ドラッグ用）
    /// </summary>
    /// <param name="imageSize">画像サイズ</param>
    /// <returns>アスペクト比</returns>
    public float DragImageAspectRatio(Vector2 imageSize)
    {
        // Width divided by height. For example, 800x400 gives 2. A zero height yields Infinity or
        // NaN rather than an exception.
        float width = imageSize.x;
        float height = imageSize.y;
        return width / height;
    }

    /// <summary>
    /// ドロップパネルのプレハブをスキル画像上に生成する
    /// </summary>
    /// <param name="dropPanelIndex">ドロップパネルのインデックス</param>
    public void CreateDropPanelPrefabOnSkillImage(int dropPanelIndex)
    { 
        GameObject dropPanel = null;
        
        // Only created here. Size, position and color are applied later by SetDropPanelObjects and
        // ScaleDropPanel.
        dropPanel = controller.CreateGameObject(dropParent.transform, dropPanelPrefabName, false);

        dropPanel.transform.name = string.Format("DropPanel{0}", dropPanelIndex + 1);

        // ドロップパネル用リストにつっこむ
        dropObjects[dropPanelIndex] = dropPanel;
    }
    /// <summary>
    /// ダミードロップパネルのプレハブをスキル画像上に生成する
    /// </summary>
    /// <param name="dummyDropPanelIndex">ダミードロップパネルのインデックス</param>
    public void CreateDummyDropPanelPrefabOnSkillImage(int dummyDropPanelIndex)
    { 
        GameObject dropPanel = null;
        
        // Dummy zones use the same DropPanelN naming as real zones, so a search by name alone can
        // match either kind.
        dropPanel = controller.CreateGameObject(dropParent.transform, dummyDropPanelPrefabName, false);

        dropPanel.transform.name = string.Format("DropPanel{0}", dummyDropPanelIndex + 1);

        // ダミードロップパネル用リストにつっこむ
        dummyDropObjects[dummyDropPanelIndex] = dropPanel;
    }

    /// <summary>
    /// 正誤ボタン画像のプレハブをスキル画像上に生成する
    /// </summary>
    /// <param name="dropPanelIndex">ドロップパネルのインデックス</param>
    public void CreateDragDropJudgeImagePrefabOnSkillImage(int dropPanelIndex)
    {
        GameObject judgeImage = null;

        // Real and dummy judge icons share the prefab and the DragDropJudgeImageN naming; they are
        // told apart only by which array holds them.
        judgeImage = controller.CreateGameObject(dropParent.transform, dragDropJudgeImagePrefabName, false);

        judgeImage.transform.name = string.Format("DragDropJudgeImage{0}", dropPanelIndex + 1);
        dragDropJudgeImages[dropPanelIndex] = judgeImage;
    }

    /// <summary>
    /// ダミー正誤ボタン画像のプレハブをスキル画像上に生成する
    /// </summary>
    /// <param name="dummyIndex">ダミードロップパネルのインデックス</param>
    public void CreateDummyDragDropJudgeImagePrefabOnSkillImage(int dummyIndex)
    {
        GameObject judgeImage = null;

        judgeImage = controller.CreateGameObject(dropParent.transform, dragDropJudgeImagePrefabName, false);

        judgeImage.transform.name = string.Format("DragDropJudgeImage{0}", dummyIndex + 1);
        dummyDragDropJudgeImages[dummyIndex] = judgeImage;
    }

    /// <summary>
    /// 模範解答用テキストのプレハブをスキル画像上に生成する
    /// </summary>
    /// <param name="dropPanelIndex">ドロップパネルのインデックス</param>
    public void CreateDragDropModelAnswerTextPrefabOnSkillImage(int dropPanelIndex)
    { 
        GameObject modelAnswerText = null;
        
        // Created hidden, at the zone's scaled position, with its text color set to a fixed code.
        modelAnswerText = controller.CreateGameObject(dropParent.transform, dragDropModelAnswerTextPrefabName, false);

        modelAnswerText.transform.name = string.Format("ModelAnswerText{0}", dropPanelIndex + 1);
        modelAnswerTexts[dropPanelIndex] = modelAnswerText;
        modelAnswerTexts[dropPanelIndex].SetActive(false);
        modelAnswerTexts[dropPanelIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(manager.DropPanelTransformX[dropPanelIndex] * compPercentage, -(manager.DropPanelTransformY[dropPanelIndex] * compPercentage));

        modelAnswerTexts[dropPanelIndex].GetComponent<Text>().color = colorCodeConverter.GetColor("#2878DC");
    }

    // 生成されたプレハブの削除
    public void DragDropGameObjectDestroy()
    {
        //スキル画像上のドラッグパネルを削除
        for (int i = 0; i < dragParentTransform.childCount; i++)
        {
            Transform t = dragParentTransform.GetChild(i);

            if (t.tag == "DragObject")
            {
                Destroy(t.gameObject);
            }
            t = null;
        }
        // ドロップパネルを削除
        for (int i = 0; i < dropParentTransform.childCount; i++)
        {
            Transform t = dropParentTransform.GetChild(i);

            // Only these five tags are removed. Other children of the background image, if any,
            // are kept.
            if (t.tag == "DropObject" || t.tag == "DragDropJudgeImage" || t.tag == "DragDropModelAnswerImage" || t.tag == "DragDropModelAnswerText" || t.tag == "DummyDropPanel")
            {
                Destroy(t.gameObject);
            }
            t = null;
        }
    }

    /// <summary>
    /// Closing the panel removes every placed and footer drag panel. The answers themselves stay in
    /// the Manager and are rebuilt on the next enable.
    /// </summary>
    void OnDisable()
    {
        // 解説欄を閉じたとき、ドラッグパネル及びドロップパネルに配置していたオブジェクトを削除し、初期化する
        DefaultPanelSet();
    }

    // Update is called once per frame
    void Update()
    {
        // 正誤判定がされた場合、正誤アイコンを一度だけ設定する
        if (manager.JudgeStatus)
        {
            // For "GC" with NoJudgeFlag set, no icons are drawn. This matches the condition used
            // when the area is built.
            if (manager.QuestionType == "G" || (manager.QuestionType == "GC" && !manager.NoJudgeFlag))
            {
                // isOnceCalled limits the icon update to one per judgement. It is reset when
                // JudgeStatus goes false, so a later judgement sets the icons again.
                if (!isOnceCalled)
                {
                    SetDragDropCorrectIncorrectIcon();
                    isOnceCalled = true;
                }
            }
        }
        else
        {
            isOnceCalled = false;
        }
    }
    /// <summary>
    /// ドロップパネルの背景色を変える
    /// </summary>
    /// <param name="dropPanelIndex">ドロップパネルのインデックス</param>
    public void ChangePanelColor(int dropPanelIndex, bool isDummyPanel = false)
    {
        // A zone with at least one dropped panel gets dropPanelActiveColor, and an empty zone gets
        // dropPanelNoActiveColor. The flag selects the dummy list and array instead of the real
        // ones.
        int dropPanelCount = 0;
        GameObject dropObject = null;

        if(isDummyPanel)
        {
            dropPanelCount = manager.AnswerDummyDropPanelIndexList[dropPanelIndex].Count;
            dropObject = dummyDropObjects[dropPanelIndex];
        }
        else
        {
            dropPanelCount = manager.AnswerDropPanelIndexList[dropPanelIndex].Count;
            dropObject = dropObjects[dropPanelIndex];
        }
        
        if (dropPanelCount > 0)
        {
            dropObject.GetComponent<Image>().color = dropPanelActiveColor;
        }
        else
        {
            dropObject.GetComponent<Image>().color = dropPanelNoActiveColor;
        }
    }

    /// <summary>
    /// Hides instead of destroying. The DummyDropPanel tag is not in this list, so dummy zones stay
    /// visible.
    /// </summary>
    void DragDropObjectsAllNoActive()
    {
        foreach (Transform t in dragParentTransform)
        {
            if (t.tag == "DragObject")
            {
                t.gameObject.SetActive(false);
            }
        }

        foreach (Transform t in dropParentTransform)
        {
            if (t.tag == "DropObject" || t.tag == "DragDropModelAnswerImage" || t.tag == "DragDropJudgeImage" || t.tag == "DragDropModelAnswerText") { t.gameObject.SetActive(false); }
        }
    }

    /// <summary>
    /// ドラッグドロップ回答設定処理 ドラッグ用パネルを定位置に配置する処理を呼び出す
    /// </summary>
    void SetDragDropAnswerArea()
    {
        // Order matters here. The arrays are sized from the Manager's counts, the parents are
        // resolved, old objects are destroyed, the background is loaded and scaled, and only then
        // is anything created that uses compPercentage.
        int currentIndex = manager.CurrentQuestionIndex - 1;

        // Drag-side arrays are indexed by drag item. Zone-side arrays are indexed by real or dummy
        // zone index, matching the Manager's answer lists.
        dragObjects = new GameObject[manager.DragImageCount];
        loupes = new GameObject[manager.DragImageCount];

        dropObjects = new GameObject[manager.DragDropAnswerCount];
        dummyDropObjects = new GameObject[manager.DummyDragDropAnswerCount];
        dragDropJudgeImages = new GameObject[manager.DragDropAnswerCount];
        dummyDragDropJudgeImages = new GameObject[manager.DummyDragDropAnswerCount];
        modelAnswerTexts = new GameObject[manager.DragDropAnswerCount];
        modelAnswerImages = new GameObject[manager.DragDropAnswerCount];


        // ドラッグパネルの親オブジェクトをreferenceに格納

        if (manager.QuestionType == "G")
        {
            dragParent = transform.Find("Footer/DragDropFooter/ScrollPanel/Content").gameObject;
        }
        else if (manager.QuestionType == "GC")
        {
            dragParent = DNDfooterCanvas.transform.Find("MultiDragDropFooter/DragDropFooter/ScrollPanel/Content").gameObject;
        }

        // ドロップパネルの親オブジェクトをreferenceに格納
        dropParent = transform.Find("DropAnswerImagePanel/DropAnswerImage").gameObject;

        // ドロップパネルの親のTransformを格納
        dragParentTransform = dragParent.transform;
        dropParentTransform = dropParent.transform;

        // Must run after the parent transforms are stored above and before any creation below.
        DragDropGameObjectDestroy();

        GameObject dragDropModelAnswerImagePanel = transform.Find("DropAnswerImagePanel").gameObject;

        string fileId = manager.DefaultImageIds[currentIndex];
        LoadImageHandler dropParentLoadImage = dropParent.gameObject.GetComponent<LoadImageHandler>();
        dropParentLoadImage.Init();

        // When the id has no usable URL, neither branch runs. The panel then keeps its previous
        // active state and the handler stays in the state Init left it in.
        if (!string.IsNullOrEmpty(fileId) && manager.AllImageUrls.ContainsKey(fileId) && !string.IsNullOrEmpty(manager.AllImageUrls[fileId]))
        {
            dragDefaultImagePath = JaltaliaPath.ImagePath() + manager.AllImageUrls[fileId];
            if (ImageReader.Exists(dragDefaultImagePath))
            {
                dragDropModelAnswerImagePanel.SetActive(true);
                dropParentLoadImage.Add(dragDefaultImagePath);
                dropParentLoadImage.Active(true);
                dropParentLoadImage.Loading();
            }
            else
            {
                dragDropModelAnswerImagePanel.SetActive(false);
                dropParentLoadImage.Active(false);
            }
        }

        if (manager.QuestionType == "GC")
        {
            dragDropModelAnswerImagePanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(583, -387);
        }

        // ドロップ側の画像のアスペクト比を調整
        DefaultImageAspectRatioFit();

        for (int i = 0; i < manager.DragImageCount; i++)
        {
            CreateDragPanelPrefabToFooter(i);
        }

        if (manager.JudgeStatus)
        {
            // After judgement, the Manager's SumImageLoadComplete counter is raised by the number
            // of drag items.
            manager.SumImageLoadComplete += manager.DragImageCount;
        }
        // Sorting runs before the already-dropped panels are destroyed, on the full set of footer
        // panels.
        DragObjectOnFooterPanelSort();
        

        // With IsDraggedMultipleTimes set, every item stays in the footer even after it has been
        // placed.
        if (!manager.IsDraggedMultipleTimes)
        {
            DestroyAlreadyDroppedPanel();
        }

        for (int i = 0; i < manager.DragDropAnswerCount; i++)
        {
            CreateDropPanelPrefabOnSkillImage(i);
        }

        for (int i = 0; i < manager.DummyDragDropAnswerCount; i++)
        {
            CreateDummyDropPanelPrefabOnSkillImage(i);
        }

        for (int i = 0; i < manager.DragDropAnswerCount; i++)
        {
            CreateModelAnswerImagePrefabOnSkillImage(i);
            CreateDragDropModelAnswerTextPrefabOnSkillImage(i);
        }

        for (int i = 0; i < manager.DragDropAnswerCount; i++)
        {
            CreateDragDropJudgeImagePrefabOnSkillImage(i);
        }
        for (int i = 0; i < manager.DummyDragDropAnswerCount; i++)
        {
            CreateDummyDragDropJudgeImagePrefabOnSkillImage(i);
        }

        // For each real zone: size, position and empty color are set, the judge icon is placed
        // (unless "GC" with NoJudgeFlag), the grid is scaled for its contents and the color is set
        // from whether the zone holds anything.
        for (int i = 0; i < manager.DragDropAnswerCount; i++)
        {
            SetDropPanelObjects(i);

            if (manager.QuestionType == "G" || (manager.QuestionType == "GC" && !manager.NoJudgeFlag))
            {
                SetAnswerJudgeImageObjects(i);
            }

            ScaleDropPanel(i);
            ChangePanelColor(i);
        }
        for (int i = 0; i < manager.DummyDragDropAnswerCount; i++)
        {
            SetDummyDropPanelObjects(i);

            if (manager.QuestionType == "G" || (manager.QuestionType == "GC" && !manager.NoJudgeFlag))
            {
                SetDummyAnswerJudgeImageObjects(i);
            }

            ScaleDropPanel(i, true);
            ChangePanelColor(i, true);
        }
        

        
        // The user's placements are rebuilt only after every zone exists, because the copies are
        // created as children of the zones.
        SetUserAnswerDragObjects();

        // 正誤判定がされた場合、解答画面の内容に合わせてパネルを更新する
        if (manager.JudgeStatus)
        {
            if (manager.QuestionType == "G" || (manager.QuestionType == "GC" && !manager.NoJudgeFlag))
            {
                SetDragDropCorrectIncorrectIcon();
                // Marks the icons as done so that Update does not set them a second time in the
                // same open.
                isOnceCalled = true;
            }
        }
    }

    public void DragObjectOnFooterPanelSort()
    {
        // ドラッグパネルの正誤によって配置し直す
        controller.SortChildObject(dragParent);
    }

    /// <summary>
    /// 設問文画像とプレハブサイズを自動調整
    /// </summary>
    void DefaultImageAspectRatioFit()
    {
        int currentIndex = manager.CurrentQuestionIndex - 1;
        string fileId = manager.DefaultImageIds[currentIndex];
        // ImageHightAndWidth returns height first and width second, which is why index 0 is read
        // as the height.
        float[] imageSize = controller.ImageHightAndWidth(fileId);
        float imageHeight = imageSize[0];
        float imageWidth = imageSize[1];

        if (manager.QuestionType == "GC")
        {
            displayAreaWidth = 1054.0f;
            displayAreaHeight = 522.0f;

            Vector2 layout_size = controller.HoldAspectScaleWidthAndHeight(imageWidth, imageHeight, displayAreaWidth, displayAreaHeight);
            isFixedWidth = controller.IsFixedWidth(layout_size, displayAreaWidth, displayAreaHeight);
            skillImageGameObjectDelta = controller.HoldAspectScaleCompPercentage(layout_size, displayAreaWidth, displayAreaHeight, isFixedWidth);

            // When width is fixed, the scale is the fitted height divided by the source height.
            // Otherwise it is the fitted width divided by the source width. For example, a fitted
            // height of 458 over a source height of 916 gives 0.5.
            if (isFixedWidth)
            {
                compPercentage = skillImageGameObjectDelta.y / imageHeight;
            }
            else
            {
                compPercentage = skillImageGameObjectDelta.x / imageWidth;
            }
        }
        else if (manager.QuestionType == "G")
        {
            displayAreaWidth = 1219.0f;
            displayAreaHeight = 458.0f;

            Vector2 layout_size = controller.HoldAspectScaleWidthAndHeight(imageWidth, imageHeight, displayAreaWidth, displayAreaHeight);
            isFixedWidth = controller.IsFixedWidth(layout_size, displayAreaWidth, displayAreaHeight);
            skillImageGameObjectDelta = controller.HoldAspectScaleCompPercentage(layout_size, displayAreaWidth, displayAreaHeight, isFixedWidth);

            if (isFixedWidth)
            {
                compPercentage = skillImageGameObjectDelta.y / imageHeight;
            }
            else
            {
                compPercentage = skillImageGameObjectDelta.x / imageWidth;
            }
        }
        // For a type other than "G" or "GC", compPercentage and the delta keep their earlier
        // values; compPercentage starts at 0.
        dropParent.GetComponent<RectTransform>().sizeDelta = skillImageGameObjectDelta;
    }

    /// <summary>
    /// ドロップパネルの設定
    /// </summary>
    /// <param name="answerIndex">配列のインデックス</param>
    void SetDropPanelObjects(int answerIndex)
    {
        //ドロップパネルにドラッグパネルが空フラグ
        dropObjects[answerIndex].GetComponent<Image>().color = dropPanelNoActiveColor;
        //ドロップパネルの表示フラグ
        dropObjects[answerIndex].SetActive(true);

        // ドロップパネルの表示サイズを計算する
        float width = manager.DropPanelWidth[answerIndex] * compPercentage;
        // Source-image units are converted to display units by compPercentage. With 0.5, a zone
        // 200 wide becomes 100 wide.
        float height = manager.DropPanelHeight[answerIndex] * compPercentage;

        // ドロップパネルの座標を計算する
        float transformX = manager.DropPanelTransformX[answerIndex] * compPercentage;
        // Y is negated so that a larger stored Y moves the zone further down in Unity's
        // upward-positive UI coordinates. For example, with compPercentage 0.5, a stored (300,
        // 150) becomes (150, -75).
        float transformY = -(manager.DropPanelTransformY[answerIndex] * compPercentage);

        // ドロップパネルの表示サイズと座標を設定する
        dropObjects[answerIndex].GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        dropObjects[answerIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(transformX, transformY);
    }

    /// <summary>
    /// ダミードロップパネルの設定
    /// </summary>
    /// <param name="dummyIndex">配列のインデックス</param>
    void SetDummyDropPanelObjects(int dummyIndex)
    {
        //ドロップパネルにドラッグパネルが空フラグ
        dummyDropObjects[dummyIndex].GetComponent<Image>().color = dropPanelNoActiveColor;
        //ドロップパネルの表示フラグ
        dummyDropObjects[dummyIndex].SetActive(true);

        // ドロップパネルの表示サイズを計算する
        float width = manager.DummyDropPanelWidth[dummyIndex] * compPercentage;
        float height = manager.DummyDropPanelHeight[dummyIndex] * compPercentage;

        // ドロップパネルの座標を計算する
        float transformX = manager.DummyDropPanelTransformX[dummyIndex] * compPercentage;
        // Same conversion for dummy zones, read from the Dummy* arrays.
        float transformY = -(manager.DummyDropPanelTransformY[dummyIndex] * compPercentage);

        // ドロップパネルの表示サイズと座標を設定する
        dummyDropObjects[dummyIndex].GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        dummyDropObjects[dummyIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(transformX, transformY);
    }

    /// <summary>
    /// ドラッグパネルのデフォルトサイズを返す
    /// </summary>
    /// <param name="isImage">画像用パネルかどうか</param>
    /// <returns>パネルのサイズ</returns>
    public Vector2 ReturnDragPanelDefaultSize(bool isImage = false)
    {
        // Fixed sizes: a square for image panels and a wider rectangle for text panels.
        if (isImage)
        {
            return new Vector2(84f, 84f);
        }
        else
        {
            return new Vector2(224f, 70f);
        }
    }

    /// <summary>
    /// ドロップパネルのサイズ調整 座標も一緒に調整する
    /// </summary>
    /// <param name="answerIndex">ドロップパネルのインデックス</param>
    public void ScaleDropPanel(int answerIndex, bool isDummyPanel = false)
    {
        GameObject dropObject = null;
        int listCount = 0;
        float width = 0;
        float height = 0;
        // The default constraintCount of 2 is kept when the zone is empty.
        int constraintCount = 2;

        if (isDummyPanel)
        {
            dropObject = dummyDropObjects[answerIndex];
            listCount = manager.AnswerDummyDropPanelIndexList[answerIndex].Count;
            width = manager.DummyDropPanelWidth[answerIndex] * compPercentage;
            height = manager.DummyDropPanelHeight[answerIndex] * compPercentage;
        }
        else
        {
            dropObject = dropObjects[answerIndex];
            listCount = manager.AnswerDropPanelIndexList[answerIndex].Count;
            width = manager.DropPanelWidth[answerIndex] * compPercentage;
            height = manager.DropPanelHeight[answerIndex] * compPercentage;
        }

        // Each cell starts at the full size of the zone, so a single dropped panel fills it.
        float cellWidth = width;
        float cellHeight = height;
        dropObject.GetComponent<GridLayoutGroup>().cellSize = new Vector2(cellWidth, cellHeight);

        if (listCount > 0)
        {
            // ドラッグパネル数
            int dragPanelNum = listCount + 1;
            // ドラッグパネルの総面積を計算して、回答欄の枠に収まるかチェックする
            float dragPanelSumWidth = cellWidth * listCount;
            float dragPanelSumHeight = cellHeight * listCount;
            // With positive sizes, this is true exactly when listCount is 2 or more. Both ratios
            // then equal listCount, so the cells shrink by that factor. For example, 3 panels in a
            // 150x60 zone get cells of 50x20.
            if (dragPanelSumWidth > width || dragPanelSumHeight > height)
            {
                // パラメータ調整（XとYの倍率を求めて、多い方に合わせる）
                float compWidth = dragPanelSumWidth / width;
                float compHeight = dragPanelSumHeight / height;
                float compVal = Math.Max(compWidth, compHeight);
                cellWidth = width / compVal;
                cellHeight = height / compVal;
                dropObject.GetComponent<GridLayoutGroup>().cellSize = new Vector2(cellWidth, cellHeight);
            }

            // ドラッグパネルがない場合2列、ある場合dragPanelNum数に合わせて列の数を変更する
            int rowsCount = dragPanelNum % 2 == 0 ? 3 : 2;
            constraintCount = rowsCount;
        }

        dropObject.GetComponent<GridLayoutGroup>().constraintCount = constraintCount;
    }

    /// <summary>
    /// モデルアンサー用の正誤判定の画像を背後に設置する
    /// </summary>
    /// <param name="answerIndex">モデルアンサーのインデックス</param>
    void SetAnswerJudgeImageObjects(int answerIndex)
    {
        // Placed at the zone's scaled position with the NG sprite, then left inactive until
        // judgement. SetDragDropCorrectIncorrectIcon later swaps the sprite and moves the icon.
        dragDropJudgeImages[answerIndex].SetActive(true);
        dragDropJudgeImages[answerIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(manager.DropPanelTransformX[answerIndex] * compPercentage, -(manager.DropPanelTransformY[answerIndex] * compPercentage));
        dragDropJudgeImages[answerIndex].GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Study/answer_list_ng");
        dragDropJudgeImages[answerIndex].SetActive(false);
    }
    /// <summary>
    /// Dummy-zone version of SetAnswerJudgeImageObjects, positioned from the Dummy* arrays.
    /// </summary>
    void SetDummyAnswerJudgeImageObjects(int dummyIndex)
    {
        dummyDragDropJudgeImages[dummyIndex].SetActive(true);
        dummyDragDropJudgeImages[dummyIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(manager.DummyDropPanelTransformX[dummyIndex] * compPercentage, -(manager.DummyDropPanelTransformY[dummyIndex] * compPercentage));
        dummyDragDropJudgeImages[dummyIndex].GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Study/answer_list_ng");
        dummyDragDropJudgeImages[dummyIndex].SetActive(false);
    }

    /// <summary>
    /// ユーザ回答を反映したドラッグパネルの配置を設定する
    /// </summary>
    void SetUserAnswerDragObjects()
    {
        // Real zones are filled first, then dummy zones. Each call clears that zone's old copies
        // before creating new ones.
        for (int i = 0; i < manager.DragDropAnswerCount; i++)
        {
            CreateDragPanelPrefabToDropPanel(i);
        }
        for (int i = 0; i < manager.DummyDragDropAnswerCount; i++)
        {
            CreateDragPanelPrefabToDummyDropPanel(i);
        }
    }

    /// <summary>
    /// ドラッグ＆ドロップのパネル、及びそれに付随するドラッグパネルを初期化する処理
    /// 解答欄を開いたとき、一度解答欄を閉じたとき
    /// </summary>
    public void DefaultPanelSet()
    {
        // Walks every real and dummy zone and then the footer content, destroying DragObject
        // children. dropObjects and dummyDropObjects must already be sized to the Manager's
        // current counts.
        for (int i = 0; i < manager.DragDropAnswerCount; i++)
        {
            for (int j = 0; j < dropObjects[i].transform.childCount; j++)
            {
                Transform t = dropObjects[i].transform.GetChild(j);
                if (t.tag == "DragObject")
                {
                    Destroy(t.gameObject);
                }
                t = null;
            }
        }
        for (int i = 0; i < manager.DummyDragDropAnswerCount; i++)
        {
            for (int j = 0; j < dummyDropObjects[i].transform.childCount; j++)
            {
                Transform t = dummyDropObjects[i].transform.GetChild(j);
                if (t.tag == "DragObject")
                {
                    Destroy(t.gameObject);
                }
                t = null;
            }
        }

        // Only dragParent is checked for null here; the zone arrays above are used without a
        // check.
        if (dragParent != null && dragParent.transform != null)
        {
            for (int i = 0; i < dragParent.transform.childCount; i++)
            {
                Transform t = dragParent.transform.GetChild(i);
                if (t.tag == "DragObject")
                {
                    Destroy(t.gameObject);
                }
                t = null;
            }
        }
    }

    /// <summary>
    /// ドラッグ＆ドロップ問題の回答が正誤判定されたとき
    /// 正誤判定アイコンの設定
    /// </summary>
    public void SetDragDropCorrectIncorrectIcon()
    {
        // A real zone shows the correct icon when JudgementResultList[question][0][zone] is true
        // and the incorrect icon otherwise. Each icon is then moved to its zone's top-left and
        // shown.
        int currentIndex = manager.CurrentQuestionIndex - 1;

        for (int i = 0; i < manager.DragDropAnswerCount; i++)
        {
            Transform t = dropObjects[i].transform;

            Image judgeImage = dragDropJudgeImages[i].GetComponentInChildren<Image>();

            int imageDropPanelCount = 0;

            // ドロップパネルのすべてのフラグが正解だったらtrueを、一つでも不正解だったらfalseとする
            if (manager.JudgementResultList[manager.CurrentQuestionIndex - 1][0][i])
            {
                judgeImage.sprite = Resources.Load<Sprite>("Images/Study/icon_correct");

                //画像のドロップパネル数を計算
                for (int j = 0; j < manager.AnswerDropPanelIndexList[i].Count; j++)
                {
                    int dropPanelIndex = manager.AnswerDropPanelIndexList[i][j];
                    if (!string.IsNullOrEmpty(manager.DragImageIds[currentIndex][dropPanelIndex])) { imageDropPanelCount++; }
                }
            }
            else
            {
                judgeImage.sprite = Resources.Load<Sprite>("Images/Study/icon_ incorrect");

                if (manager.AnswerDropPanelIndexList[i].Count > 0)
                {
                    //画像のドロップパネル数を計算
                    for (int j = 0; j < manager.AnswerDropPanelIndexList[i].Count; j++)
                    {
                        int dropPanelIndex = manager.AnswerDropPanelIndexList[i][j];
                        if (!string.IsNullOrEmpty(manager.DragImageIds[currentIndex][dropPanelIndex])) { imageDropPanelCount++; }
                    }
                }
            }
            AnswerJudgeImageTopLeft(i);
            dragDropJudgeImages[i].SetActive(true);
        }

        // Dummy zones are judged only by emptiness. Any dropped panel shows the incorrect icon,
        // and an empty dummy zone shows the correct icon.
        for (int i = 0; i < manager.DummyDragDropAnswerCount; i++)
        {
            Transform t = dummyDropObjects[i].transform;

            Image judgeImage = dummyDragDropJudgeImages[i].GetComponentInChildren<Image>();
            GameObject dirrutyTextObj = dummyDragDropJudgeImages[i].transform.Find("DummyText").gameObject;
            Text dirrutyText = dirrutyTextObj.GetComponent<Text>();

            int imageDropPanelCount = 0;

            if (manager.AnswerDummyDropPanelIndexList[i].Count > 0)
            {
                judgeImage.sprite = Resources.Load<Sprite>("Images/Study/icon_ incorrect");
                for (int j = 0; j < manager.AnswerDummyDropPanelIndexList[i].Count; j++)
                {
                    int dropPanelIndex = manager.AnswerDummyDropPanelIndexList[i][j];
                    if (!string.IsNullOrEmpty(manager.DragImageIds[currentIndex][dropPanelIndex])) { imageDropPanelCount++; }
                }
            }
            else
            {
                judgeImage.sprite = Resources.Load<Sprite>("Images/Study/icon_correct");
            }
            AnswerDummyJudgeImageTopLeft(i);
            dummyDragDropJudgeImages[i].SetActive(true);
        }

    }

    /// <summary>
    /// 正誤判定アイコンの場所を左詰めにする
    /// </summary>
    /// <param name="dropPanelIndex">ドロップパネルのインデックス</param>
    void AnswerJudgeImageLeft(int dropPanelIndex)
    {
        // The icon is moved left by half the scaled zone width plus half its own width times
        // compPercentage. For example, zone width 200, icon width 40 and scale 0.5 give a shift of
        // 50 + 10 = 60 from the zone's X.
        float dropPanelWidthHalf = manager.DropPanelWidth[dropPanelIndex] * compPercentage / 2;
        float dragDropJudgeImageWidth = dragDropJudgeImages[dropPanelIndex].GetComponent<RectTransform>().sizeDelta.x * compPercentage / 2;
        float widthRange = dropPanelWidthHalf + dragDropJudgeImageWidth;
        float transformX = manager.DropPanelTransformX[dropPanelIndex] * compPercentage - widthRange;
        float transformY = -(manager.DropPanelTransformY[dropPanelIndex] * compPercentage);
        dragDropJudgeImages[dropPanelIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(transformX, transformY);
    }
    /// <summary>
    /// Dummy-zone version of AnswerJudgeImageLeft.
    /// </summary>
    void AnswerDummyJudgeImageLeft(int dummyIndex)
    {
        float dropPanelWidthHalf = manager.DummyDropPanelWidth[dummyIndex] * compPercentage / 2;
        float dragDropJudgeImageWidth = dummyDragDropJudgeImages[dummyIndex].GetComponent<RectTransform>().sizeDelta.x * compPercentage / 2;
        float widthRange = dropPanelWidthHalf + dragDropJudgeImageWidth;
        float transformX = manager.DummyDropPanelTransformX[dummyIndex] * compPercentage - widthRange;
        float transformY = -(manager.DummyDropPanelTransformY[dummyIndex] * compPercentage);
        dummyDragDropJudgeImages[dummyIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(transformX, transformY);
    }

    /// <summary>
    /// 正誤判定アイコンの場所を左上にする
    /// </summary>
    /// <param name="dropPanelIndex">ドロップパネルのインデックス</param>
    void AnswerJudgeImageTopLeft(int dropPanelIndex)
    {
        // The icon sits 90% of the way from the stored point toward the zone's upper-left corner.
        // For example, a 200x100 zone at (300, 150) with scale 0.5 gives halves of 50 and 25, and
        // an icon position of (150 - 45, -75 + 22.5) = (105, -52.5).
        float dropPanelWidthHalf = manager.DropPanelWidth[dropPanelIndex] * compPercentage / 2;
        float dropPanelHeightHalf = manager.DropPanelHeight[dropPanelIndex] * compPercentage / 2;
        float widthRange = dropPanelWidthHalf * 0.9f;
        float heightRange = dropPanelHeightHalf * 0.9f;
        float transformX = manager.DropPanelTransformX[dropPanelIndex] * compPercentage - widthRange;
        float transformY = -(manager.DropPanelTransformY[dropPanelIndex] * compPercentage) + heightRange;
        dragDropJudgeImages[dropPanelIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(transformX, transformY);
    }
    /// <summary>
    /// Dummy-zone version of AnswerJudgeImageTopLeft.
    /// </summary>
    void AnswerDummyJudgeImageTopLeft(int dummyIndex)
    {
        float dummyDropPanelWidthHalf = manager.DummyDropPanelWidth[dummyIndex] * compPercentage / 2;
        float dummyDropPanelHeightHalf = manager.DummyDropPanelHeight[dummyIndex] * compPercentage / 2;
        float widthRange = dummyDropPanelWidthHalf * 0.9f;
        float heightRange = dummyDropPanelHeightHalf * 0.9f;
        float transformX = manager.DummyDropPanelTransformX[dummyIndex] * compPercentage - widthRange;
        float transformY = -(manager.DummyDropPanelTransformY[dummyIndex] * compPercentage) + heightRange;
        dummyDragDropJudgeImages[dummyIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(transformX, transformY);
    }

    public void ResetButtonProcess()
    {
        // Clears every placement, rebuilds all footer panels, resets the stored judgement and then
        // saves. Because it runs from the reset button, the Manager's lists change on disk, not
        // just on screen.
        int currentIndex = manager.CurrentQuestionIndex - 1;
        // ドラッグパネルとドロップパネルを初期化する
        DefaultPanelSet();

        // The inner loop replaces a non-empty list with a new empty one on its first pass, and
        // then Count is 0, so it stops. Lists that are already empty are left as they are.
        for (int i = 0; i < manager.AnswerDropPanelIndexList.Count; i++)
        {
            for (int j = 0; j < manager.AnswerDropPanelIndexList[i].Count; j++)
            {
                manager.AnswerDropPanelIndexList[i] = new List<int>();
            }
            ChangePanelColor(i);
        }

        for (int i = 0; i < manager.AnswerDummyDropPanelIndexList.Count; i++)
        {
            for (int j = 0; j < manager.AnswerDummyDropPanelIndexList[i].Count; j++)
            {
                manager.AnswerDummyDropPanelIndexList[i] = new List<int>();
            }
            ChangePanelColor(i, true);
        }

        // フッター側にドラッグパネルを戻して配置する
        for (int i = 0; i < manager.DragImageCount; i++)
        {
            // Every item goes back to the footer, and nothing is removed afterward because all
            // answer lists are now empty.
            CreateDragPanelPrefabToFooter(i);
        }

        if(manager.QuestionType == "G" || (manager.QuestionType == "GC" && !manager.NoJudgeFlag))
        {
            if (manager.JudgementResultList.ContainsKey(currentIndex))
            {
                for (int i = 0; i < manager.JudgementResultList[currentIndex][0].Count; i++)
                {
                    // Real zones go back to not correct.
                    manager.JudgementResultList[currentIndex][0][i] = false;
                }
            }

            if (manager.DummyDropAnswerResultList.ContainsKey(currentIndex))
            {
                if (manager.DummyDropAnswerResultList[currentIndex].ContainsKey(0))
                {
                    for (int i = 0; i < manager.DummyDropAnswerResultList[currentIndex][0].Count; i++)
                    {
                        // Dummy zones go back to true, matching the rule that an empty dummy zone
                        // counts as correct.
                        manager.DummyDropAnswerResultList[currentIndex][0][i] = true;
                    }
                }
            }
            

        }
        // The cleared answers are written out immediately through the scene's SaveSetting.
        SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
        saveSetting.UserAnswerHistorySave();
        saveSetting.AutoSave();
    }

    public void LoupeClickProcess(int dragPanelIndex)
    {
        //全てのサムネイルを消す
        foreach (RectTransform thumnailPanel in skillFooterImageModal.transform.Find("MovingPanel/MaskPanel/FooterImagePanel").gameObject.GetComponent<RectTransform>())
        {
            thumnailPanel.gameObject.SetActive(false);
        }

        skillFooterImageModal.SetActive(false);


        // SkillFooterImageModalで選択されたものがどの番号かを保持する
        string refName = loupes[dragPanelIndex].transform.parent.gameObject.transform.parent.gameObject.name;
        int number;
        if (refName.Contains("DragPanel"))
        {
            // int.Parse throws a FormatException when the name has no plain number after the
            // prefix is removed.
            number = int.Parse(refName.Replace("DragPanel", "")) - 1;
        }
        else
        {
            number = int.Parse(refName.Replace("DragDropModelAnswerImage", "")) - 1;
        }

        // The selected index is stored in the Manager before DragPanelName is called.
        manager.SelectedImage = number;
        //クリックされた番号から表示するフッター画像が決まる
        skillFooterImageModal.GetComponent<SkillFooterImageModal>().DragPanelName(refName);

        // ドラッグフッターのZ座標を変更する
        Vector3 newPosition = dragDropFooter.transform.position;
        // Only z changes; the footer keeps its x and y.
        newPosition.z = 90f; 
        dragDropFooter.transform.position = newPosition;

        skillFooterImageModal.SetActive(true);

        // Tells the Manager that a modal window is now open.
        manager.ModalWindowFlag = true;
    }

    // 破棄時の処理
    void OnDestroy()
    {
        // Drops every cached reference when the component is destroyed. No objects are destroyed
        // here.
        manager = null;
        DNDfooterCanvas = null;
        colorCodeConverter = null;

        dragParent = null;
        dropParent = null;
        childObject = null;
        dragObjects = null;
        dropObjects = null;
        dummyDropObjects = null;
        dragDropJudgeImages = null;
        dummyDragDropJudgeImages = null;
        modelAnswerTexts = null;
        modelAnswerImages = null;
        modelAnswerImages = null;
        dragParentTransform = null;
        dropParentTransform = null;

        modelAnswerModalButton = null;

        footer = null;

        dragDefaultImagePath = null;

        controller = null;

        contactColumnPopupButton = null;

        resetButton = null;
        loupes = null;
        skillFooterImageModal = null;
        dragDropFooter = null;

}
}
