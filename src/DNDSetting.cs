/*
 * Builds Manager's drag-and-drop state for a question whose first answer field (aIdx 0) has type
 * "G". InitDNDValue allocates the caption array from the panel count. It sizes the drop and dummy
 * geometry arrays from DragDropAnswerCount and DummyDragDropAnswerCount, which it reads from
 * Manager, and it clears the per-area lists and counters. SetDNDData then splits the field's areas
 * into drop areas (with panel indexes) and dummy areas (without). It records captions and image
 * counts and converts each area's editor rectangle into app coordinates through Controller, using
 * the question image's size and the fixed editor canvas size.
 */
using System.Collections.Generic;
using UnityEngine;

public class DNDSetting : MonoBehaviour
{
    // manager
    Manager manager;
    Controller c;

    // 静的変数
    private const float EditCanvasWidth2 = 665; // クイズエディタのキャンバスのwidthの値は一定らしいので、固定にしました(※注： 今後の仕様変更に注意)
    /// <summary>
    /// Both constants are passed as the source canvas size to every Controller conversion in
    /// SetDNDData.
    /// </summary>
    private const float EditCanvasHeight2 = 330; // クイズエディタのキャンバスのheightの値は330で一定らしいので、固定にしました(※注： 今後の仕様変更に注意)

    void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// ドラッグ＆ドロップで使う配列の初期化処理
    /// </summary>
    public void InitDNDValue(AnswerFields a, int aIdx)
    {
        // Only field index 0 of type "G" initialises anything; otherwise the Manager values keep
        // their previous state.
        string qtype = a.type;

        // ドラック&ドロップで使う配列の初期化
        if (aIdx == 0 && qtype == "G")
        {
            // クイズパネルのイメージの数
            manager.DragImageCount = a.panels.Count;

            // クイズパネルのテキストの配列(image:nullも含んだ配列)
            manager.DragObjCaption = new string[manager.DragImageCount];

            // ドロップできる場所にパネル配置（配列）
            manager.DropPanelWidth = new float[manager.DragDropAnswerCount];
            // These four arrays are indexed in parallel by drop area. SetDNDData writes one slot
            // per area that has panel indexes, so DragDropAnswerCount must be at least that
            // number.
            manager.DropPanelHeight = new float[manager.DragDropAnswerCount];
            manager.DropPanelTransformX = new float[manager.DragDropAnswerCount];
            manager.DropPanelTransformY = new float[manager.DragDropAnswerCount];

            // ドロップできないダミーのAreaパネルの位置（配列）
            manager.DummyDropPanelWidth = new float[manager.DummyDragDropAnswerCount];
            // The same rule applies to the dummy arrays: DummyDragDropAnswerCount must be at least
            // the number of areas with no panel indexes.
            manager.DummyDropPanelHeight = new float[manager.DummyDragDropAnswerCount];
            manager.DummyDropPanelTransformX = new float[manager.DummyDragDropAnswerCount];
            manager.DummyDropPanelTransformY = new float[manager.DummyDragDropAnswerCount];

            // 各DropPanelの子のImagePieceがドロップされているDropPanelのリスト:EachDropPanelIndexesList
            manager.EachDropPanelIndexesList = new List<List<int>>();

            // 各DropPanelごとに、一時的にドロップされたImagePieceのImagePieceState(ImagePieceIndex)を格納するリスト
            manager.AnswerDropPanelIndexList = new List<List<int>>();

            // 各DummyDropPanelごとに、一時的にドロップされたImagePieceのImagePieceState(ImagePieceIndex)を格納するリスト
            manager.AnswerDummyDropPanelIndexList = new List<List<int>>();

            // drop_flag変数の初期化
            manager.DropFlag = false;

            // ドラッグ＆ドロップ合わせで、画像を配置していく上でのamswer.answersに格納した回数（ユーザー回答を保存したときにリセットの必要あり）
            manager.SumDragImageCount = 0;
        }
    }

    /// <summary>
    /// モデル解答データを格納するModelAnwerクラスに設定をまとめて行う場所（簡略化）
    /// </summary>
    public void SetDNDData(AnswerFields a, int aIdx)
    {
        // Manager's current index is one-based here, while DefaultImageIds is read from zero. For
        // example, question 1 reads DefaultImageIds[0].
        int qIdx = manager.CurrentQuestionIndex - 1;
        string qtype = a.type;

        // ドラッグ＆ドロップ
        if (aIdx == 0 && qtype == "G")
        {
            // 問題文に画像あり
            if (string.IsNullOrEmpty(a.image) != true)
            {
                // A question image counts toward SumQuestionImageCount, in addition to each image
                // panel counted in the loop below.
                manager.SumQuestionImageCount++;
            }

            var panelArea = new List<Areas>();
            var dummyPanelArea = new List<Areas>();

            for (int j = 0; j < a.areas.Count; j++)
            {
                // An area with one or more panel indexes becomes a drop panel, and an empty list
                // makes it a dummy. Each group keeps the order of the areas list.
                if (a.areas[j].panel_indexes.Count > 0)
                {
                    panelArea.Add(a.areas[j]);
                }
                else
                {
                    dummyPanelArea.Add(a.areas[j]);
                }
            }

            var drag_obj = a.panels;
            // DragObjCaption was sized in InitDNDValue, so that method must have run for the same
            // field before the caption loop writes to it.
            manager.DragImageCount = drag_obj.Count;

            // モデル解答座ドラッグ要素が他のドロップパネルやダミーのドロップパネルに対してもドラックできるかけどうか
            if (a.selectable_type == "multi")
            {
                // 何回でもドラックできる
                manager.IsDraggedMultipleTimes = true;
            } else if (a.selectable_type == "once")
            {
                // 1回のみドラックできる
                manager.IsDraggedMultipleTimes = false;
            }

            // ドラッグする画像要素のループ
            for (int j = 0; j < manager.DragImageCount; j++)
            {
                var drag_obj_d = drag_obj[j];

                if (drag_obj_d.type == "image")
                {
                    // Image panels get a null caption so that captions stay index-aligned with
                    // panels. They also add to both the question image total and
                    // SumDragImageCount. Panels of other types leave their slot unchanged.
                    manager.DragObjCaption[j] = null;
                    manager.SumQuestionImageCount++;
                    manager.SumDragImageCount++;
                }
                else if (drag_obj_d.type == "text")
                {
                    manager.DragObjCaption[j] = drag_obj_d.data;
                }
            }

            // Controller measures this question's image, and its result is read with height at
            // index 0 and width at index 1.
            var imgUrl = manager.DefaultImageIds[qIdx];
            float[] imgHeightAndwidtha = c.ImageHightAndWidth(imgUrl);
            float imgHeight = imgHeightAndwidtha[0];
            float imgWidth  = imgHeightAndwidtha[1];

            // ドロップ領域で使うDropPanel用に、配置場所を保持しておく配列
            for (int j = 0; j < panelArea.Count; j++)
            {
                // Each drop area j appends one index list and one empty answer list. This keeps
                // EachDropPanelIndexesList and AnswerDropPanelIndexList aligned with the geometry
                // arrays at j, and it relies on InitDNDValue having emptied both lists.
                var area = panelArea[j];

                var indexList = new List<int>();
                foreach (var index in area.panel_indexes)
                {
                    indexList.Add(index);
                }
                // The area's indexes are copied before sorting, so {3,1} is stored as {1,3} and
                // the area object is left unchanged.
                indexList.Sort(); // 昇順に並べる
                manager.EachDropPanelIndexesList.Add(indexList);

                var pos   = c.ConvertXYEditToApp(area.geom.left, area.geom.top, imgWidth, imgHeight, EditCanvasWidth2, EditCanvasHeight2); // クイズエディタからマネジブルアプリにおける座標へ変換
                float width, height; 
                // A scale of 0 is treated as 1. For example, scaleX 1.5 with width 100 passes 150
                // to the distance conversion, while scaleX 0 passes 100.
                if (area.geom.scaleX != 0)  // 画像の横幅を変更する
                {
                    width = area.geom.scaleX; // 新しく、 @ver 4.9.0において拡大率から求める
                } else
                {
                    width = 1;
                }

                if (area.geom.scaleY != 0)  // 画像の縦幅を変更する
                {
                    height = area.geom.scaleY; // 新しく、 @ver 4.9.0において拡大率から求める
                }
                else
                {
                    height = 1;
                }
                manager.DropPanelWidth[j] = c.ConvertDistEditToApp( area.geom.width * width, imgWidth, imgHeight, EditCanvasWidth2, EditCanvasHeight2); // パネルの「横」をマネジブルアプリでの対応値へ入れ替える
                manager.DropPanelHeight[j] = c.ConvertDistEditToApp(area.geom.height * height, imgWidth, imgHeight, EditCanvasWidth2, EditCanvasHeight2); // パネルの「縦」をマネジブルアプリでの対応値へ入れ替える

                // The converted top-left corner becomes the centre. X adds half the width, and Y
                // negates the converted top and adds half the height. For example, pos (10, 20)
                // with a 40×30 panel gives (30, -5).
                manager.DropPanelTransformX[j]  = pos.x + manager.DropPanelWidth[j] / 2;  // x座標平面上の真ん中だから、パネルの横幅の半分を足してやる
                manager.DropPanelTransformY[j]  = -pos.y + manager.DropPanelHeight[j] / 2; 

                // ドラッグパネルがドロップされる配列
                manager.AnswerDropPanelIndexList.Add(new List<int>());
            }

            // ダミーパネル用に、配置場所を保持しておく配列
            for (int j = 0; j < dummyPanelArea.Count; j++)
            {
                // Dummy areas go through the same conversion as drop areas. Here dummyLeftX and
                // dummyLeftY hold the scale factors, with 0 read as 1.
                var area = dummyPanelArea[j];
                var pos  = c.ConvertXYEditToApp(area.geom.left, area.geom.top, imgWidth, imgHeight, EditCanvasWidth2, EditCanvasHeight2);
               
                float dummyLeftX, dummyLeftY;
                if (area.geom.scaleX != 0)  // 画像の横幅を変更する
                {
                    dummyLeftX = area.geom.scaleX; // 新しく、 @ver 4.9.0において拡大率から求める
                }
                else
                {
                    dummyLeftX = 1;
                }

                if (area.geom.scaleY != 0)  // 画像の縦幅を変更する
                {
                    dummyLeftY = area.geom.scaleY; // 新しく、 @ver 4.9.0において拡大率から求める
                }
                else
                {
                    dummyLeftY = 1;
                }

                manager.DummyDropPanelWidth[j] = c.ConvertDistEditToApp(area.geom.width * dummyLeftX, imgWidth, imgHeight, EditCanvasWidth2, EditCanvasHeight2); // パネルの「横」をマネジブルアプリでの対応値へ入れ替える
                manager.DummyDropPanelHeight[j] = c.ConvertDistEditToApp(area.geom.height * dummyLeftY, imgWidth, imgHeight, EditCanvasWidth2, EditCanvasHeight2); // パネルの「縦」をマネジブルアプリでの対応値へ入れ替える

                // The centre is computed as for drop panels, and one empty answer list is appended
                // per dummy area to keep the indexes aligned.
                manager.DummyDropPanelTransformX[j] = pos.x + manager.DummyDropPanelWidth[j] / 2;  // x座標平面上の真ん中だから、パネルの横幅の半分を足してやる
                manager.DummyDropPanelTransformY[j] = -pos.y + manager.DummyDropPanelHeight[j] / 2; 

                // ドラッグパネルがドロップされる配列
                manager.AnswerDummyDropPanelIndexList.Add(new List<int>());
            }
        }
    }

    void OnDestroy()
    {
        manager = null;
        c = null;
    }
}
