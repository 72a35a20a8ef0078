/*
 * Builds the footer strip of image thumbnails for the current question and lays it out. On enable
 * it finds Manager and Controller, passes the popup button and the question's popup title and
 * message to Controller, then builds the strip. Update rebuilds the strip whenever Manager's
 * question index changes. Each build destroys the old thumbnails, creates one per footer image,
 * then sets spacing, panel width, left padding and the Prev/Next buttons from the image count and
 * whether the question has a popup message.
 */
using System.Collections.Generic; // List型を使いたいので
using UnityEngine;
using UnityEngine.UI;

public class Footer : MonoBehaviour
{
    [SerializeField] private HorizontalLayoutGroup horizontalLayoutGroup;
    [SerializeField] private Button prevImageButton;
    [SerializeField] private Button nextImageButton;
    [SerializeField] private Button popupButton;
    [SerializeField] private ScrollRect footerImagePanel;
    [SerializeField] private RectTransform footerImagePanelRectTransform;
    [SerializeField] private FooterImage footerImagePrefab;

    private Manager manager;
    private Controller controller;

    /// <summary>
    /// Question index the strip was last built for; Update compares it with Manager each frame.
    /// </summary>
    private int holdQuestionNumber;
    private int holdFooterImageCount;

    // フッターに表示する画像のリスト
    private List<FooterImage> footerImages = new List<FooterImage>();

    // デフォルトの最大表示画像数
    private int defaultCount = 4;

    void OnEnable()
    {
        // Managerスクリプトをくっつけてあるオブジェクトを探します
        manager = FindObjectOfType<Manager>();

        // Controllerスクリプトをくっつけてあるオブジェクトを探します
        controller = FindObjectOfType<Controller>();

        // CurrentQuestionIndex starts at 1, so question 3 reads entry 2 of the popup lists.
        int num = manager.CurrentQuestionIndex - 1;
        string title = manager.ContactColumnPopupTitle[num];
        string message = manager.ContactColumnPopupMessage[num].content;

        controller.PopUpButtonDisplay(popupButton.gameObject, title, message);

        FooterInitialize();
    }

    void OnDestroy()
    {
        horizontalLayoutGroup = null;
        prevImageButton = null;
        nextImageButton = null;
        popupButton = null;
        footerImagePanel = null;
        footerImagePanelRectTransform = null;
        footerImagePrefab = null;

        manager = null;
        controller = null;

        footerImages = null;
    }

    void Update()
    {
        // A rebuild runs only when the index differs from the last one built, so most frames cost
        // just this comparison.
        if(holdQuestionNumber != manager.CurrentQuestionIndex)
        {
            FooterInitialize();
            holdQuestionNumber = manager.CurrentQuestionIndex;
        }
    }

    private void FooterInitialize()
    {
        // CurrentQuestionIndexの初期値は１
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        // Recorded here as well, so the next Update does not repeat the build that OnEnable just
        // did.
        holdQuestionNumber = manager.CurrentQuestionIndex;

        holdFooterImageCount = manager.FooterImageCount;

        // フッター画像のインスタンスを削除
        if(footerImages.Count > 0)
        {
            foreach(var footerImage in footerImages)
            {
                // Destroy takes effect at frame end, so the list is cleared right after to drop
                // the old instances.
                Destroy(footerImage.gameObject);
            }
            footerImages.Clear();
        }

        // フッター画像のインスタンスを作成し、画像情報の代入
        for(int i = 0; i < manager.FooterImageCount; i++)
        {
            // With false the prefab keeps its local layout under the scroll content, where the
            // layout group places it.
            var footerImage = Instantiate(footerImagePrefab, footerImagePanel.content, false);
            footerImages.Add(footerImage);
            string caption = manager.FooterImageCaptions[i];
            // Captions are shared by slot across questions, while ids are looked up per question
            // (zero-based) and per slot.
            string imageId = manager.FooterImageIds[currentQuestionIndex][i];
            // An empty id, an id missing from AllImageUrls, an empty URL, or a file not found at
            // the built path all leave the slot with its thumbnail hidden.
            if(!string.IsNullOrEmpty(imageId)
                && manager.AllImageUrls.ContainsKey(imageId)
                && !string.IsNullOrEmpty(manager.AllImageUrls[imageId]))
            {
                // The stored URL is appended to the base image path, and SetImage receives this
                // full path.
                string imagePath = Jaltalia.JaltaliaPath.ImagePath()
                    + manager.AllImageUrls[imageId];
                if(Jaltalia.ImageReader.Exists(imagePath))
                {
                    footerImage.SetImage(imagePath, caption, i);
                }
                else
                {
                    footerImage.SetThumbnailActive(false);
                }
            }
            else
            {
                footerImage.SetThumbnailActive(false);
            }
        }

        // 表示する画像数に応じて、項目間と左側のパディングを設定
        if (defaultCount < manager.FooterImageCount)  // 画像数が多いときの処理
        {
            // フッター画像同士の項目間の空白の調整
            horizontalLayoutGroup.spacing = 20f;
        
            // 画像数が多いときはポップアップウィンドウのボタントリガーが
            // フッター画像と被ってしまうので，ポップアップウィンドウを右にずらして対応
            if (!string.IsNullOrEmpty(manager.ContactColumnPopupMessage[currentQuestionIndex].content))
            {
                // Example: 6 images on a question with a popup message give spacing 20, width
                // 1400, padding 5, and both scroll buttons shown with Next enabled.
                footerImagePanelRectTransform.sizeDelta = new Vector2(1400f, footerImagePanelRectTransform.sizeDelta.y);    // 矩形サイズ調整
                horizontalLayoutGroup.padding.left = 5;    // 左側のパディングの調整
                prevImageButton.gameObject.SetActive(true);    // previmagebuttonをオンに
                nextImageButton.gameObject.SetActive(true);    // nexttmagebuttonをオンに
                nextImageButton.interactable = true;    //初期では表示される画像数に関わらず，Nextボタンは押せるようにしておく
            }
            else
            {
                // With no popup message, the scroll buttons stay hidden even when there are more
                // than four images.
                footerImagePanelRectTransform.sizeDelta = new Vector2(1760f, footerImagePanelRectTransform.sizeDelta.y);    // 矩形サイズ調整
                horizontalLayoutGroup.padding.left = 70;    // 左側のパディングの調整
                prevImageButton.gameObject.SetActive(false);    // previmagebuttonをオフに
                nextImageButton.gameObject.SetActive(false);    // nexttmagebuttonをオフに
                nextImageButton.interactable = false;
            }
        }
        else  // 画像数が少ないときの処理（defaultCount >= manager.FooterImageCount）
        {
            // At four or fewer images the buttons are hidden and the spacing widens to 120. Width
            // and padding follow the same popup-message rule as above.
            horizontalLayoutGroup.spacing = 120f;    // フッター画像同士の項目間の空白の調整
            prevImageButton.gameObject.SetActive(false);    // previmagebuttonをオフに
            nextImageButton.gameObject.SetActive(false);    // nexttmagebuttonをオフに

            if (!string.IsNullOrEmpty(manager.ContactColumnPopupMessage[currentQuestionIndex].content))
            {
                footerImagePanelRectTransform.sizeDelta = new Vector2(1400f, footerImagePanelRectTransform.sizeDelta.y);    // 矩形サイズ調整
                horizontalLayoutGroup.padding.left = 5;    // 左側のパディングの調整
            }
            else
            {
                footerImagePanelRectTransform.sizeDelta = new Vector2(1760f, footerImagePanelRectTransform.sizeDelta.y);    // 矩形サイズ調整
                horizontalLayoutGroup.padding.left = 70;    // 左側のパディングの調整
            }
        }
    }  
}
