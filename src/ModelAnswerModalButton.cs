/*
 * Shows a modal with the model answer for "G" and "GC" drag-and-drop questions. The first click
 * after each enable builds the modal from a prefab. It loads the question's background image and
 * fits it to a fixed display area to get a scale factor. It then places one drop panel per answer
 * at scaled positions and fills each with the cards expected in it. Later clicks only show the
 * modal again; Close hides it, and OnEnable destroys the old modal and rearms the build.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jaltalia;

public class ModelAnswerModalButton : MonoBehaviour
{
    private Manager manager;
    private Controller controller;
    private DragDropAnswerPanel dragDropAnswerPanel;
    private GameObject[] dropObjects;
    private GameObject modelAnswerModal;
    private GameObject dropAnswerImage;
    private GameObject[] modelAnswerImages;
    /// <summary>
    /// Ratio from question image pixels to displayed size, set by DefaultImageAspectRatioFit and
    /// applied to drop panel positions and sizes; it stays 0 until that method runs.
    /// </summary>
    private float compPercentage;
    private float displayAreaWidth;             // 表示エリア(画像を表示させる枠)の横
    private float displayAreaHeight;            // 表示エリア(画像を表示させる枠)の縦
    private bool isFixedWidth;                  // 横(true)と縦(false)のどっちを固定して比率を算出するか
    private Vector2 skillImageGameObjectDelta;   // アンカーをポイントした場合の画像サイズ

    private string dropPanelPrefabName = "DropPanel";
    private string modelAnswerModalPrefabName = "ModelAnswerModalCanvas";
    private string dragPanelPrefabName = "DragPanel";
    private string dragImagePanelPrefabName = "DragImagePanel";

    /// <summary>
    /// True until the modal has been built for the current enable; OnEnable sets it back to true.
    /// </summary>
    private bool isFirstOnClick;

    /// <summary>
    /// Makes the canvas lookup in OnEnable run only on the first enable.
    /// </summary>
    private bool isStart = true;
    private GameObject DNDcanvas;
    private GameObject contentCanvas;
    private Canvas modelAnswerModalCanvas;

    void Awake()
    {
        // FindObjects
        manager = FindObjectOfType<Manager>();
        controller = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// OnEnable
    /// </summary>
    void OnEnable()
    {
        // On the first enable the modal field is still null; on later enables the modal built
        // earlier is passed for destruction, so the next click builds a fresh one.
        FindObjectOfType<Controller>().DestroyGameObject(modelAnswerModal);
        isFirstOnClick = true;
        if (isStart)
        {
            ModelAnswerModalButtonStart();
            isStart = false;
        }
    }

    /// <summary>
    /// ModelAnswerModalButtonStart
    /// </summary>
    private void ModelAnswerModalButtonStart()
    {
        DNDcanvas = GameObject.Find("DNDCanvas");
        contentCanvas = GameObject.Find("ContentCanvas");
    }

    public void OnClick()
    {

        string testString = manager.QuestionType;
        if (testString == "G" || testString == "GC")
        {
            SetDragDropModelAnswerPanel();
        }
    }

    /// <summary>
    /// 模範解答表示処理 [ドラッグ＆ドロップ]
    /// </summary>
    private void SetDragDropModelAnswerPanel()
    {

        if (isFirstOnClick)
        {
            // 模範解答画面 : Create Prefab
            Controller controller = FindObjectOfType<Controller>();
            // The modal canvas is created from its prefab with no parent. Its title comes from
            // SentenceController's judge text for "correct", and Close is wired to the close
            // button.
            GameObject modelAnswerModalCanvasObject = controller.CreateGameObject(null, modelAnswerModalPrefabName, true);
            modelAnswerModalCanvas = modelAnswerModalCanvasObject.GetComponent<Canvas>();
            modelAnswerModal = modelAnswerModalCanvas.transform.Find("ModelAnswerModal").gameObject;
            GameObject questionTitleTextGameObject = modelAnswerModal.transform.Find("QuestionTitleText").gameObject;
            questionTitleTextGameObject.GetComponent<Text>().text = SentenceController.sentence.JudgeText("correct");
            GameObject closeButtonGameObject = modelAnswerModal.transform.Find("CloseButton").gameObject;
            closeButtonGameObject.GetComponent<Button>().onClick.AddListener(Close);
            modelAnswerModal.SetActive(true);
            manager.ModalWindowFlag = true;

            // 表示する問題のid
            int currentQuestionIndex = manager.CurrentQuestionIndex - 1;

            // DragDropAnswerPanel生成
            dragDropAnswerPanel = new DragDropAnswerPanel();

            // ModelAnswerImage生成
            modelAnswerImages = new GameObject[manager.DragImageCount];

            // /ドロップ回答数分の配列
            dropObjects = new GameObject[manager.DragDropAnswerCount];

            // ドラッグ＆ドロップ問題の表示エリアをグローバル変数として保持しておく
            dropAnswerImage = modelAnswerModal.transform.Find("DropAnswerImagePanel/DropAnswerImage").gameObject;
            // The background image is loaded only when the question has an image id with a
            // non-empty URL and the file exists under the image path; otherwise the image is
            // hidden. The sizing below runs in every case.
            LoadImageHandler dropAnswerImageLoadImageHandler = dropAnswerImage.GetComponent<LoadImageHandler>();
            dropAnswerImageLoadImageHandler.Init();

            string defaultImageId = manager.DefaultImageIds[currentQuestionIndex];
            if (!string.IsNullOrEmpty(defaultImageId) && manager.AllImageUrls.ContainsKey(defaultImageId) && !string.IsNullOrEmpty(manager.AllImageUrls[defaultImageId]))
            {
                string defaultImagePath = JaltaliaPath.ImagePath() + manager.AllImageUrls[defaultImageId];
                if (ImageReader.Exists(defaultImagePath))
                {
                    dropAnswerImageLoadImageHandler.Add(defaultImagePath);
                    dropAnswerImageLoadImageHandler.Active(true);
                    dropAnswerImageLoadImageHandler.Loading();
                }
                else
                {
                    dropAnswerImageLoadImageHandler.Active(false);
                }
            }
            else
            {
                dropAnswerImageLoadImageHandler.Active(false);
            }
            // Must run before the drop panels are placed, because it sets compPercentage and the
            // image size they are scaled against.
            DefaultImageAspectRatioFit();

            // 表示しに行く画像の数を保存しておく
            int count = 0;
            foreach (List<int> aitListItem in manager.AnswerDropPanelIndexList)
            {
                foreach (int item in aitListItem)
                {
                    count++;
                }
            }
            foreach (List<int> aitListItem in manager.AnswerDummyDropPanelIndexList)
            {
                foreach (int item in aitListItem)
                {
                    count++;
                }
            }
            // The expected load count is the total number of cards in the user's drop-panel and
            // dummy-panel lists, and the completed count starts again from 0.
            manager.SumQuestionImageCount = count;
            manager.SumImageLoadComplete = 0;

            for (int i = 0; i < manager.DragDropAnswerCount; i++)
            {
                // dropObjects was allocated just above, so every entry is null here and a new
                // DropPanel is always created.
                if (dropObjects[i] == null)
                {
                    dropObjects[i] = controller.CreateGameObject(dropAnswerImage.transform, dropPanelPrefabName, false);
                }

                // Set Object Name And Parent
                dropObjects[i].transform.name = string.Format("DropPanel{0}", i + 1);
                // Alpha 0 hides the panel's own background, so only its cards show.
                dropObjects[i].GetComponent<Image>().color = new Color32(255, 255, 255, 0);

                // SetTransform
                float x = manager.DropPanelTransformX[i] * compPercentage;
                float y = manager.DropPanelTransformY[i] * compPercentage;
                // Stored coordinates are multiplied by compPercentage and y is negated for
                // anchoredPosition. For example, (100, 50) at a scale of 0.5 gives (50, -25).
                dropObjects[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(x, -y);

                // ドロップ枠拡張
                int dragPanelCount = manager.EachDropPanelIndexesList[i].Count;
                // The grid's cell size and column count depend on how many cards the model answer
                // puts in this panel.
                ScaleDropPanelForModelAnswer(dropObjects[i], i, dragPanelCount, compPercentage);

                // SetText
                for (int j = 0; j < dragPanelCount; j++)
                {
                    // Each expected card index for this panel becomes one card object inside it.
                    int modelAnswerDragPanelIndex = manager.EachDropPanelIndexesList[i][j];
                    SetDragDropModelAnswer(controller, dropObjects[i].transform, modelAnswerDragPanelIndex);
                }
            }

            isFirstOnClick = false;
        }
        else
        {
            modelAnswerModal.SetActive(true);
            manager.ModalWindowFlag = true;
        }
        // A sorting order of 100 keeps the modal canvas in front while it is open; Close sets it
        // back to 0.
        modelAnswerModalCanvas.sortingOrder = 100;
    }

    /// <summary>
    /// APH : 可変背景画像を現在のスマホ画面のサイズにあわせる
    /// </summary>
    private void DefaultImageAspectRatioFit()
    {
        // 現在の問題indexの可変背景画像の縦横比を取り出す
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;

        string DefaultImageId = manager.DefaultImageIds[currentQuestionIndex];
        // The returned array holds the height first, then the width.
        float[] heightWidth = controller.ImageHightAndWidth(DefaultImageId);
        float imageHeight = heightWidth[0];
        float imageWidth = heightWidth[1];


        // Each question type has its own display area: 1054×546 for "GC" and 1219×458 for "G".
        // Controller returns the fitted size, and the scale is fitted size divided by image size
        // on the side named below. For example, a fitted height of 300 for an image 600 high gives
        // 0.5.
        if (manager.QuestionType == "GC")
        {
            displayAreaWidth = 1054;
            displayAreaHeight = 546;
            // 拡張・縮小を行うための作業
            Vector2 AspectWithHeight = controller.HoldAspectScaleWidthAndHeight(imageWidth, imageHeight, displayAreaWidth, displayAreaHeight);
            isFixedWidth = controller.IsFixedWidth(AspectWithHeight, displayAreaWidth, displayAreaHeight);
            skillImageGameObjectDelta = controller.HoldAspectScaleCompPercentage(AspectWithHeight, displayAreaWidth, displayAreaHeight, isFixedWidth);
            if (isFixedWidth)
            {
                // 横幅が固定の場合は、高さの拡張・縮小率を算出
                compPercentage = skillImageGameObjectDelta.y / imageHeight;
            }
            else
            {
                // 縦幅が固定の場合は、横幅の拡張・縮小率を算出
                compPercentage = skillImageGameObjectDelta.x / imageWidth;
            }

        }
        else if (manager.QuestionType == "G")
        {
            displayAreaWidth = 1219;
            displayAreaHeight = 458;
            // 拡張・縮小を行うための作業
            Vector2 AspectWithHeight = controller.HoldAspectScaleWidthAndHeight(imageWidth, imageHeight, displayAreaWidth, displayAreaHeight);
            isFixedWidth = controller.IsFixedWidth(AspectWithHeight, displayAreaWidth, displayAreaHeight);
            skillImageGameObjectDelta = controller.HoldAspectScaleCompPercentage(AspectWithHeight, displayAreaWidth, displayAreaHeight, isFixedWidth);
            if (isFixedWidth)
            {
                // 横幅が固定の場合は、高さの拡張・縮小率を算出
                compPercentage = skillImageGameObjectDelta.y / imageHeight;
            }
            else
            {
                // 縦幅が固定の場合は、横幅の拡張・縮小率を算出
                compPercentage = skillImageGameObjectDelta.x / imageWidth;
            }
        }

        // RawImageの表示サイズを変更
        dropAnswerImage.GetComponent<RectTransform>().sizeDelta = skillImageGameObjectDelta;
    }
    /// <summary>
    /// DropPanel拡張
    /// </summary>
    /// <param name="dropObject"></param>
    /// <param name="dragPanelCount"></param>
    public void ScaleDropPanelForModelAnswer(GameObject dropObject, int answerIndex, int dragPanelCount, float compPercentage)
    {
        // The panel's stored size is scaled to the display; cells start at the full panel size
        // with two columns.
        float width = manager.DropPanelWidth[answerIndex] * compPercentage;
        float height = manager.DropPanelHeight[answerIndex] * compPercentage;

        float fitablePanelWidth = width;  //正方形
        float fitablePanelHeight = height;  //正方形


        dropObjects[answerIndex].GetComponent<GridLayoutGroup>().cellSize = new Vector2(fitablePanelWidth, fitablePanelHeight);
        int constraint = 2;
        dropObjects[answerIndex].GetComponent<GridLayoutGroup>().constraintCount = constraint;

        //　ドラッグパネル直径
        if (dragPanelCount > 0)
        {
            int col = 1;
            float displayWidth = 0.0f;
            float displayHeight = 0.0f;

            //　ドラッグパネルのサイズを枠に対して調整する
            for (int j = 0; j < dragPanelCount; j++)
            {
                // On the first pass the display size is the full panel times the count, so both
                // ratios equal the count and each cell shrinks to 1/count of the panel. Later
                // passes multiply the shrunken cell by the count, which no longer exceeds the
                // panel, so nothing changes. For example, a 100×60 panel with 3 cards gets cells
                // of about 33.3×20.
                displayWidth = fitablePanelWidth * dragPanelCount;
                displayHeight = fitablePanelHeight * dragPanelCount;

                float scale = 0.0f;
                if ((displayWidth > width) || (displayHeight > height))
                {

                    float judgeScaleWidth = displayWidth / width;
                    float judgeScaleHeight = displayHeight / height;
                    if (judgeScaleWidth == judgeScaleHeight)
                    {
                        scale = judgeScaleWidth;
                    }
                    else if (judgeScaleWidth > judgeScaleHeight)
                    {
                        scale = judgeScaleWidth;
                    }
                    else if (judgeScaleHeight > judgeScaleWidth)
                    {
                        scale = judgeScaleHeight;
                    }
                    else
                    {
                        // "ERROR : Scale"
                        scale = 1.0f;
                    }

                    fitablePanelWidth = width / scale;
                    fitablePanelHeight = height / scale;

                    dropObjects[answerIndex].GetComponent<GridLayoutGroup>().cellSize = new Vector2(fitablePanelWidth, fitablePanelHeight);
                }

                col++;

            }
            // col ends at dragPanelCount + 1, so an odd count gives three columns and an even
            // count gives two. For example, 3 cards give col 4 and a constraint of 3.
            if (col == 1)
            {
                constraint = 1;
            }
            else
            {
                if (col % 2 == 0)
                {
                    constraint = 3;
                }
                else
                {
                    constraint = 2;
                }
            }

            dropObjects[answerIndex].GetComponent<GridLayoutGroup>().constraintCount = constraint;
        }
    }

    /// <summary>
    /// 設定した回答内容を表示する
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="dropObjectTransform"></param>
    /// <param name="modelAnswerDragPanelIndex"></param>
    public void SetDragDropModelAnswer(Controller controller, Transform dropObjectTransform, int modelAnswerDragPanelIndex)
    {
        GameObject dragPanelObject = null;

        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        string dragImageId = manager.DragImageIds[currentQuestionIndex][modelAnswerDragPanelIndex];
        // A non-empty image id selects the image-card prefab. The card name gets the same
        // one-based suffix that DragPanel parses.
        if (!string.IsNullOrEmpty(dragImageId))
        {
            dragPanelObject = controller.CreateGameObject(dropObjectTransform, dragImagePanelPrefabName, false);
        }
        else
        {
            dragPanelObject = controller.CreateGameObject(dropObjectTransform, dragPanelPrefabName, false);
        }

        dragPanelObject.transform.name = string.Format("DragPanel{0}", modelAnswerDragPanelIndex + 1);
        GameObject textObject = dragPanelObject.transform.Find("Text").gameObject;
        LoadImageHandler loadImageHandler = dragPanelObject.transform.Find("Image").gameObject.GetComponent<LoadImageHandler>();
        loadImageHandler.Init();
        GameObject loupeImage = loadImageHandler.transform.Find("Loupe").gameObject;

        // The text shows only when the image id has no usable URL. If the id has a URL but its
        // file is missing, both the text and the image end up hidden.
        if (!string.IsNullOrEmpty(dragImageId) && manager.AllImageUrls.ContainsKey(dragImageId) && !string.IsNullOrEmpty(manager.AllImageUrls[dragImageId]))
        {
            textObject.SetActive(false);
            string dragImagePath = JaltaliaPath.ImagePath() + manager.AllImageUrls[dragImageId];

            if (ImageReader.Exists(dragImagePath))
            {
                //---------------------
                // ドラッグオブジェクトの画像問題
                //---------------------
                loupeImage.SetActive(false);
                loadImageHandler.Add(dragImagePath);
                loadImageHandler.Active(true);
                loadImageHandler.Loading();
            }
            else
            {
                loadImageHandler.Active(false);
            }
        }
        else
        {
            //---------------------
            // ドラッグオブジェクトの文章問題
            //---------------------
            textObject.SetActive(true);
            // The caption is looked up by card index alone, not by question.
            textObject.GetComponent<TMPro.TMP_Text>().text = manager.DragObjCaption[modelAnswerDragPanelIndex];
            loadImageHandler.Active(false);
        }
    }

    /// <summary>
    /// 問題文の画像縦横比を計算
    /// </summary>
    /// <param name="imagePath"></param>
    /// <returns></returns>
    private float DragDropModelAnswerImageAspect(string imagePath)
    {
        Vector2 imageSize = ImageReader.getSize(imagePath);
        float width = imageSize.x;
        float height = imageSize.y;
        // Width over height; for example, an 800×400 image gives 2.
        return width / height;
    }

    /// <summary>
    /// Registered on the close button. The built modal is kept, so the next click shows it again
    /// without rebuilding.
    /// </summary>
    private void Close()
    {
        modelAnswerModalCanvas.sortingOrder = 0;
        modelAnswerModal.SetActive(false);
        manager.ModalWindowFlag = false;
    }

    private void OnDestroy()
    {
        manager = null;
        controller = null;
        dragDropAnswerPanel = null;
        dropObjects = null;
        modelAnswerModal = null;
        dropAnswerImage = null;
        modelAnswerImages = null;
        DNDcanvas = null;
        contentCanvas = null;
        modelAnswerModalCanvas = null;
    }
}
