/*
 * Makes a UI image draggable and zooms the selected footer image in steps on each click. A drag
 * moves this object by the pointer's world-space movement, scaled up. A click first moves this
 * object's pivot toward the clicked point, then applies the next of three scale increments to the
 * selected footer image; the third increment returns it to its starting size. The step counter and
 * rate table live on the shared manager. They are reset on enable and whenever the current
 * question changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Scaling : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    // x軸、y軸の大きさを変数に取る（実際にtransform.localScale.xとかで代用でも良いが,記述を短くしたくて変数にしました。）
    private float x;
    private float y;

    private Transform mainImage;

    private Manager manager;

    // フッターの拡大表示
    private Transform[] footerImages;

    /// <summary>
    /// The question index seen last, used by Update to detect a question change.
    /// </summary>
    private int holdQuestionIndex;

    private float[,] positionRange;

    private GameObject Prefab;

    private GameObject pointObject;

    private Vector3 clickPosition;

    /// <summary>
    /// Pointer positions in world space used to compute per-frame drag movement.
    /// </summary>
    Vector3 firstPosition;     // 初めの位置
    Vector3 currentPosition;   // 現在位置
    Vector3 previousPosition;  // 一つ前のフレームの位置
    /// <summary>
    /// True between the start and end of a drag, so clicks during a drag do not zoom.
    /// </summary>
    private bool isdragged;


    void Awake()
    {
        manager = FindObjectOfType<Manager>();
        holdQuestionIndex = manager.CurrentQuestionIndex;
    }

    void OnDestroy()
    {
        mainImage = null;
        manager = null;
        footerImages = null;
        positionRange = null;
        Prefab = null;
        pointObject = null;
    }

    void OnEnable()
    {
        ScalingInitialize();
    }

    void Update()
    {
        // A new question restarts the zoom sequence and re-caches the footer images.
        if (holdQuestionIndex != manager.CurrentQuestionIndex)
        {
            ScalingInitialize();
            holdQuestionIndex = manager.CurrentQuestionIndex;
        }
    }

    private void ScalingInitialize()
    {
        manager = FindObjectOfType<Manager>();
        manager.ScalingRateIndex = 0;

        // Three additive increments: from scale 1 they give 2.5, then 3.0, then 1.0 again.
        manager.ScalingRate = new float[] { 1.5f, 0.5f, -2 };

        // Expects 20 siblings named FooterImage1 to FooterImage20 under this object's parent; a
        // missing one makes the scale read fail.
        footerImages = new Transform[20];
        for (int i = 0; i < footerImages.Length; i++)
        {
            footerImages[i] = transform.parent.gameObject.transform.Find($"FooterImage{i + 1}");
            x = footerImages[i].transform.localScale.x;
            y = footerImages[i].transform.localScale.y;
        }
    }

    //マウスのボタンを押したときのイベントを追加
    public void OnBeginDrag(PointerEventData data)   // InvalidOperationExceptionになっていたため、「IBeginDragHandler」を追加し修正
    {
        isdragged = true;
        previousPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }

    //マウスのボタンを押し続けているイベントを追加
    public void OnDrag(PointerEventData data)
    {
        currentPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector3 diff = currentPosition - previousPosition;

        // アタッチしたオブジェクトを移動
        diff.x *= 30f;
        diff.y *= 30f;
        transform.localPosition += diff;
        previousPosition = currentPosition;
    }

    // ドラッグ終了の処理を書く
    public void OnEndDrag(PointerEventData data)   // InvalidOperationExceptionになっていたため、「IEndDragHandler」を追加し修正
    {
        isdragged = false;
    }

    // クリックした座標にポイントを表示する
    public void OnClick()
    {
        // A click that arrives while a drag is active is ignored.
        if (isdragged == true) { return; }

        //クリックポイントを格納する変数clickPointを作る
        Prefab = (GameObject)Resources.Load("Prefabs/Study/PointObject");

        clickPosition = Input.mousePosition;
        // z = 10 sets the distance from the camera used when converting the click to world space.
        clickPosition.z = 10;

        // A temporary marker is spawned as a child, only so its anchoredPosition gives the click
        // point in this object's local UI coordinates.
        pointObject = Instantiate(Prefab, Camera.main.ScreenToWorldPoint(clickPosition), Prefab.transform.rotation, gameObject.transform);

        // クリックした座標からAnchorに対する補正値を計算
        // ① pivot 計算式(センター補正値)を求める
        float grobalPointObjectMoveX = pointObject.GetComponent<RectTransform>().anchoredPosition.x;  // クリックした座標からの補正値位置まで移動する量
        float grobalPointObjectMoveY = pointObject.GetComponent<RectTransform>().anchoredPosition.y;  // クリックした座標からの補正値位置まで移動する量

        float grobalPointObjectSizeX = gameObject.GetComponent<RectTransform>().sizeDelta.x;  // アタッチしているオブジェクトの横幅
        float grobalPointObjectSizeY = gameObject.GetComponent<RectTransform>().sizeDelta.y;  // アタッチしているオブジェクトの縦幅

        float grobalPointObjectParentSizeX = gameObject.transform.parent.gameObject.GetComponent<RectTransform>().sizeDelta.x;  // 親オブジェクトの横幅
        float grobalPointObjectParentSizeY = gameObject.transform.parent.gameObject.GetComponent<RectTransform>().sizeDelta.y;  // 親オブジェクトの縦幅

        // 中央補正地基準 = X:親オブジェクトの横幅 + アタッチしているオブジェクトの横幅
        //                 Y:親オブジェクトの縦幅 + アタッチしているオブジェクトの縦幅
        float centerAdjustmentX = grobalPointObjectParentSizeX + grobalPointObjectSizeX;
        float centerAdjustmentY = grobalPointObjectParentSizeY + grobalPointObjectSizeY;

        // 中央補正地基準にmousePositionから求められたピクセル座標(anchoredPositoinX,Y)を割って補正値を求める
        float adjustmentX = grobalPointObjectMoveX / centerAdjustmentX;
        float adjustmentY = grobalPointObjectMoveY / centerAdjustmentY;

        // 求められた補正値をアタッチしているスクリプトの対象に設定
        gameObject.GetComponent<RectTransform>().SetPivotWithKeepingPosition(adjustmentX, adjustmentY);

        // 拡大用の中央補正地基準にポイントを作ったので削除
        Destroy(pointObject);
        pointObject = null;

        mainImage = footerImages[manager.SelectedImage];

        // 図を段階的に拡大。3回目のクリックで元の大きさに戻す。
        if (manager.ScalingRate.Length > manager.ScalingRateIndex)
        {
            manager.ScalingRateIndex++;
            // The increment is taken at the post-increment index minus one, so the first click
            // uses 1.5.
            x = mainImage.transform.localScale.x + manager.ScalingRate[manager.ScalingRateIndex - 1];
            y = mainImage.transform.localScale.y + manager.ScalingRate[manager.ScalingRateIndex - 1];
            mainImage.transform.localScale = new Vector3(x, y, 1);

            // 拡大がMAXを超えたらポジションと中央補正値を初期化
            if (manager.ScalingRateIndex == 3)
            {
                manager.ScalingRateIndex = 0;
            }

            if (manager.ScalingRateIndex == 0)
            {
                RectTransformExtensions.SetPivotWithKeepingPosition(gameObject.GetComponent<RectTransform>(), 0.5f, 1.0f);    
                gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
            }
        }
    }
}
