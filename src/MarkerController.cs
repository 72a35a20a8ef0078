/*
 * Lets a learner highlight spans of a passage in a TextMeshPro input field, stores the spans as
 * character ranges and grades them against answer ranges. Pointer down, drag begin and pointer up
 * arrive as InitMarker, BeginMarker and EndMarker in that order. EndMarker turns the selection
 * into a range and merges it into the sorted range list. It then rebuilds the passage with mark
 * tags around each range, judges it and saves. The input field is a prefab instance that is
 * recreated after each marking, so scroll offsets are saved on pointer down and restored
 * afterwards; Manager holds the passage, answer ranges and results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;


public class MarkerController : MonoBehaviour
{
    // タグ．本当はシステム側で定義せずにSentenceデータから取得してくるやり方がいいと思う．
    public string tag_front = "<mark=#FF1DCEaa>";
    /// <summary>
    /// tag_front and tag_back wrap each marked span in the saved text. Their combined length is how
    /// far FixPos shifts each later range, and GetAnswerTagPos searches for these exact strings, so
    /// changing either changes how saved texts are read back.
    /// </summary>
    public string tag_back = "</mark>";
    private string markerInputPrefabPath = "Prefabs/Study/MarkerInputField";
    /// <summary>
    /// Used as the selection colour once a drag begins; markerTransparent is the same colour with
    /// alpha 0 and hides the selection a plain click makes.
    /// </summary>
    private Color markerColor = new Color32(255, 29, 206 , 192);
    private Color markerTransparent = new Color32(255, 29, 206 , 0);
    /// <summary>
    /// DestroyMarkerInputPrefab and the click test in Update both find the input field by this tag,
    /// so the prefab must carry it.
    /// </summary>
    private string MARKER_OBJECT_TAG = "MarkerInputField";
    public class Pos
    {
        public int start;
        public int end;
    }
    
    /// <summary>
    /// EndMarker stores a new range only while this is true, so a press and release with no drag
    /// never adds one.
    /// </summary>
    private bool isBeginDrag; // BeginDrag時(ドラッグした時)にfalseからtrueに変わる．この対策がないと前回のマーキングが消失する．
    
    private int[] newLineTagPos; // 改行のある場所のindex

    /// <summary>
    /// Marked ranges in positions of the text without tags, kept sorted by start after each
    /// addition and copied to manager.MarkerUserInputs.
    /// </summary>
    private List<MarkerUserInput> markerUserInputs;
    /// <summary>
    /// Each index where a newline starts in the user text, along with -1 entries, filled by
    /// SetNewLinePositionList; NewUserInputsList uses it to join ranges split at a line break.
    /// </summary>
    private List<int> newLinePositionList;

    private Controller c;
    private Manager manager;
    private TMP_InputField inputField;
    private RectTransform scrollRect;
    private RectTransform caretRect;
    private float scrollTop;
    private float scrollBottom;
    private TMP_Text output;
    private TextMeshProUGUI result;
    private string selected;

    // InputFieldのcaretの位置．カーソル位置．
    public int caretPos; // 今何番目にいるのか
    
    public int selectionPos; // 選択されている文章の目安．
    // 選択した文字列を取得
    [SerializeField]  // <= これ入れないとInspector出てこない
    private string str;
    private string markedText;

    private int start_position;
    private int end_position;
    /// <summary>
    /// Counts pointer downs since the last EndMarker; InitMarker does its setup only for the first,
    /// so further presses before release keep the saved anchor.
    /// </summary>
    private int initMarkerCnt = 0;
    
    /// <summary>
    /// 正解の数
    /// </summary>
    private int answerNum;
    /// <summary>
    /// 今マーカーで選択している解答の数
    /// </summary>
    private int currentAnswerNum;

    /// <summary>
    /// 値としてFieldにかかれている数字だが，実際は無意味．selectionAnchorPosition + 0.９８９とかも入る．
    /// </summary>
    private int inputFieldSelectionAnchorPosition;

    /// <summary>
    /// 値としてFieldにかかれている数字だが，実際は無意味．selectionFocusPosition + 0.９８９とかも入る．
    /// </summary>
    private int inputFieldSelectionFocusPosition;

    /// <summary>
    /// Merged model and other answer ranges, built once per enable; incorrectPositionList holds the
    /// gaps between them, which Judge treats as areas a marker must not touch.
    /// </summary>
    private List<MarkerCorrectPosition> correctPositionList;
    private List<MarkerIncorrectPosition> incorrectPositionList;

    /// <summary>
    /// FobiddenMarkerInputCheck blocks marking once markerUserInputs reaches this count.
    /// </summary>
    private const int USER_MARKER_INPUT_LIMIT = 20; // マーキングボックス作成上限数

    private void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }

    void OnEnable()
    {
        // Any tagged field left from an earlier enable is scheduled for removal before a new one
        // is made.
        DestroyMarkerInputPrefab();
        // マーカー入力プレハブの生成
        if (!manager.JudgeStatus)  // 判定画面でない時
        {
            // Order matters: CreateMarkerInputPrefab sets inputField, the initializer needs it and
            // creates newLinePositionList, and SetMarkerInputField fills that list. When
            // manager.JudgeStatus is true none of this runs and no input field is created.
            CreateMarkerInputPrefab();

            // マーカー入力フィールドの初期化
            InithializeMarkerInputFieldValue();  // 解答アノテーション情報の取得

            SetMarkerInputField();  // 前回の入力情報の保持．複数展開契機がここなので，openTextFolderで展開してからここに

            // マーカー開始終了位置のセット
            ResetPos();  // InitMarker(マーキング開始)し忘れて、マーキングした時にresetさせる
        }
    }

    private void Update() 
    {    
        // A left click that hits no 2D collider, or one without the marker tag, moves the caret to
        // the end of the text without selecting (the false argument). Camera.main must exist here.
        if(Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction);
            if(IsPushOutOfRangeMarkerArea(hit))
            {
                inputField?.MoveTextEnd(false);
            }
        }
    }

    /// <summary>
    /// Returns false only when the ray hits an object tagged MARKER_OBJECT_TAG; a miss and any
    /// other tag both count as outside.
    /// </summary>
    private bool IsPushOutOfRangeMarkerArea(RaycastHit2D hit2d)
    {
        if(hit2d)
        {
            if(hit2d.transform.gameObject.tag == MARKER_OBJECT_TAG)
                return false;
            else
                return true;
        }
        else
            return true;
    }

    /// <summary>
    /// Needs inputField from CreateMarkerInputPrefab. The incorrect ranges use the length of
    /// manager.UserMarkerText as it stands now, which in OnEnable is before SetMarkerInputField
    /// reassigns it.
    /// </summary>
    public void InithializeMarkerInputFieldValue()
    {
        markerUserInputs = new List<MarkerUserInput>();
        newLinePositionList = new List<int>();
        inputField.interactable = true;  // 下線の存在

        answerNum = GetAnswerNum();

        List<QuestionMarkerModelAnswerText> questionMarkerModelAnswerTexts = new List<QuestionMarkerModelAnswerText>(manager.MarkerModelAnswerTexts);
        List<QuestionMarkerOtherAnswerText> questionMarkerOtherAnswerTexts = new List<QuestionMarkerOtherAnswerText>(manager.MarkerOtherAnswerTexts);

        correctPositionList = SetMarkerCorrectPosition(questionMarkerModelAnswerTexts, questionMarkerOtherAnswerTexts);
        // MarkerCorrectPosition型からMarkerIncorrectPosition型を生成
        incorrectPositionList = SetMarkerIncorrectPosition(correctPositionList);
    }

    // ユーザーのマーカー入力処理を流し込む
    public void SetMarkerInputField()
    {
        // 一度展開して保存時にuserMarkerTextを取得
        if(manager.UserMarkerText.Contains(tag_front))
        {
            // Saved text that already holds a mark tag is shown as is, and its ranges are
            // recovered from the tag positions.
            inputField.text = manager.UserMarkerText;
            markerUserInputs = GetAnswerTagPos(manager.UserMarkerText);
        }
        else
        {
            // No mark tag means no saved marking, so the untagged passage becomes the user text.
            manager.UserMarkerText = manager.MarkerText;
            inputField.text = manager.UserMarkerText;
        }
        
        // 改行の場所を取得
        SetNewLinePositionList(manager.UserMarkerText);
    }

    /// <summary>
    /// Loads the prefab from Resources and parents it with worldPositionStays false so it keeps its
    /// layout relative to this object. Sets inputField, caretRect and scrollRect, which every later
    /// marking step uses.
    /// </summary>
    public void CreateMarkerInputPrefab()
    {
        GameObject markerInputField = null;
        // 親要素に設定したいオブジェクトを読み込む
        markerInputField = (GameObject)Instantiate(Resources.Load(markerInputPrefabPath));
        // 親オブジェクトを設定
        markerInputField.transform.SetParent(this.gameObject.transform, false);
        // The caret lookup below still uses the "(Clone)" name, not the name set here.
        markerInputField.transform.name = "MarkerInputField";

        // M&M, email, radio向けの調整
        if(manager.QuestionType == "DC")
        {
            // Question type "DC" gets a fixed position and size for the field and its scrollbar;
            // other types keep the prefab layout.
            markerInputField.GetComponent<RectTransform>().anchoredPosition = new Vector2(-2.5f, -35.5f);
            markerInputField.GetComponent<RectTransform>().sizeDelta = new Vector2(1023f, 465f);
            GameObject scrollbar = markerInputField.transform.Find("Scrollbar").gameObject;
            scrollbar.GetComponent<RectTransform>().anchoredPosition = new Vector2(496f, 0.8f);
            scrollbar.GetComponent<RectTransform>().sizeDelta = new Vector2(6f, 454f);
        }

        // プレハブの呼び出しフィールドのセット
        inputField = markerInputField.GetComponent<TMP_InputField>();
        caretRect = markerInputField.transform.Find("Text Area/MarkerInputField(Clone) Input Caret").gameObject.GetComponent<RectTransform>();
        GameObject textArea = markerInputField.transform.Find("Text Area/Text").gameObject;
        scrollRect = textArea.GetComponent<RectTransform>();

        // マーカータスクの注意書き
        this.gameObject.transform.Find("Panel/Text").GetComponent<UnityEngine.UI.Text>().text = Jaltalia.SentenceController.sentence.DisplayAnswerText;
    }

    /// <summary>
    /// 設問ごとに破棄．
    /// </summary>
    public void DestroyMarkerInputPrefab()
    {
        // Destroy takes effect after the current frame update, so the child count and indices stay
        // fixed during this loop, and the old field still exists when a new one is created right
        // after.
        for(int i = 0; i < this.gameObject.transform.childCount; i++)
        {
            Transform t = this.gameObject.transform.GetChild(i);
            
            if(t.tag == MARKER_OBJECT_TAG)
            {
                Destroy(t.gameObject);
                t = null;
            }
        }
    }

    /// <summary>
    /// マーキングBOXの制限数を超えたかチェックし，超えていたら，マーキング無効化
    /// </summary>
    /// <returns>上限数を超えていたらtrue．超えていなかったらfalse．</returns>
    private bool FobiddenMarkerInputCheck(){
        bool result = false;
        // Example: with 20 stored ranges this returns true and marking is blocked; with 19 one
        // more may be added.
        if(markerUserInputs.Count() >= USER_MARKER_INPUT_LIMIT) {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Called on pointer down. Enables or disables the field by the marker limit on every press,
    /// but the scroll save, hidden selection and anchor capture run only for the first press since
    /// EndMarker reset initMarkerCnt.
    /// </summary>
    public void InitMarker()
    {
        initMarkerCnt++;
        // マーキング数/枠の上限に達していればマーキングを無効化し，他の処理を実行させない
        if(FobiddenMarkerInputCheck())
        {
            inputField.DeactivateInputField();        
            inputField.interactable = false;        
        }
        else
        {
            inputField.ActivateInputField();           
            inputField.interactable = true;       
        }

        if(initMarkerCnt > 1)
        {
            return;
        }
        
        SaveScrollPosition();       

        // The selection is hidden so the one-character selection set below is not shown unless a
        // drag begins.
        inputField.selectionColor = markerTransparent;        //選択文字列の指定

        inputFieldSelectionAnchorPosition = inputField.selectionAnchorPosition;        

        inputField.selectionFocusPosition = inputField.selectionAnchorPosition + 1;  // 選択対象を文字列の先頭に設定されたカーソルに一文字ずらす
    }

    /// <summary>
    /// Called when a drag starts; records that a drag happened and makes the selection visible in
    /// markerColor.
    /// </summary>
    public void BeginMarker()
    {
        isBeginDrag = true;
        inputField.selectionColor = markerColor;
    }

    /// <summary>
    /// Called on pointer up. Resets initMarkerCnt so the next press runs InitMarker's setup again.
    /// At the limit or without a drag it only recomputes the range and leaves. Otherwise it adds
    /// the new range unless it overlaps a stored one, then rebuilds the tagged text, judges, saves
    /// and recreates the field.
    /// </summary>
    public void EndMarker()
    {
        initMarkerCnt = 0;
        if(FobiddenMarkerInputCheck())
        {
            // At the limit nothing new is stored or saved.
            inputField.interactable = false;
            MarkerPositionSet();
            inputField.DeactivateInputField();
            return;
        }
        inputField.interactable = true;            

        // マウスドラッグがなかったらマーキングしない．
        if(!isBeginDrag)
        {
            MarkerPositionSet();
            inputField.DeactivateInputField();
            return;
        }

        // Only the drag path reads the focus position; the anchor was captured in InitMarker.
        inputFieldSelectionFocusPosition = inputField.selectionFocusPosition;        

        MarkerPositionSet();        

        // 新しいマーカー位置情報をmarkerUserInputsに生成
        if(markerUserInputs.Count == 0)
        {
            // A first range is added directly; a 0..0 range from a selection-less release is
            // dropped later by NewUserInputsList, which keeps only start < end.
            MarkerUserInput markerUserInput = new MarkerUserInput();
            markerUserInput.start_position = start_position;
            markerUserInput.end_position = end_position;
            
            markerUserInputs.Add(markerUserInput);            
        }
        else
        {
            foreach(MarkerUserInput m in markerUserInputs)  // 同じ範囲のマーキングがされていないかどうかチェック．
            {
                // Ranges overlap when each starts before the other ends. Example: stored 5..10 and
                // new 8..12 overlap (5 < 12 and 10 > 8), so the new one is dropped and the caret
                // goes to 5; a new 10..15 only touches 5..10 (10 > 10 is false) and is accepted.
                if(m.start_position < end_position && m.end_position > start_position) {
                    this.isBeginDrag = false;
                    inputField.selectionColor = markerTransparent;

                    // The return below skips the rebuild and save, so a rejected range leaves the
                    // text and saved data unchanged.
                    ResetPos();                    

                    inputField.selectionAnchorPosition = m.start_position;
                    inputField.selectionFocusPosition = m.start_position;

                    inputField.ForceLabelUpdate();     // 解答例にスクロール位置を戻す               
                    return;
                }
            }

            MarkerUserInput markerUserInput = new MarkerUserInput();
            markerUserInput.start_position = start_position;
            markerUserInput.end_position = end_position;
            markerUserInputs.Add(markerUserInput);                        
        }
        
        // markerUserInputs を start_position の昇順にソート
        markerUserInputs.Sort(
            delegate(MarkerUserInput a, MarkerUserInput b) {
                // Subtraction works as the comparer because positions are non-negative and far
                // below the int range.
                return a.start_position - b.start_position;
            }
        );

        // 文末改行が解答情報に含まれている際の対策
        markerUserInputs = NewUserInputsList(markerUserInputs);

        // markerUserInputs keeps positions in untagged text; FixPos returns shifted copies, so the
        // stored list is not changed.
        List<MarkerUserInput> list = markerUserInputs;
        // 以前タグを流し込んでいる場合のIndex補正
        list = FixPos(list);
        List<string> dstList = new List<string>();

        // Tags go into the untagged passage, not into the current user text, so each rebuild
        // starts from scratch.
        string text = manager.MarkerText;

        // Ranges are applied in ascending order, and each earlier one has already added a tag
        // pair, which FixPos accounted for. Example with S the combined tag length: ranges 1..3
        // and 4..5 over "abcdef" become 1..3 and 4+S..5+S, giving "a", tag_front, "bc", tag_back,
        // "d", tag_front, "e", tag_back, "f".
        foreach (MarkerUserInput m in list)
        {
            // テキストデータをstart_positionとend_positionで分割する
            string prev = text.Substring(0, m.start_position);
            string target = text.Substring(m.start_position, m.end_position - m.start_position);
            string last = text.Substring(m.end_position);
            
            // テキストデータにタグを付与する
            dstList.Add(prev);
            dstList.Add(tag_front);
            dstList.Add(target);
            dstList.Add(tag_back);

            dstList.Add(last);

            // テキストデータを再結合する            
            text = string.Join("", dstList);

            dstList = null;
            dstList = new List<string>();                    
        }
        // inputFieldにテキストを適用する
        var result = text;

        // The tagged text is what SetMarkerInputField reloads on the next enable.
        manager.UserMarkerText = result;
        manager.MarkerUserInputs = markerUserInputs;

        ResetPos();  // マーキング終了情報のリセット

        // 判定する・判定しない 要素をつくる
        if(manager.QuestionType == "D" || (manager.QuestionType == "DC" && manager.NoJudgeFlag == false))
        {
            Judge();
        }

        // A SaveSetting must exist in the scene; its calls run in this order and end with
        // JsonSave.
        SaveSetting s = FindObjectOfType<SaveSetting>();
        s.EvalueationAxesPointsCalc();
        s.SetUserAnswerResult();
        s.UserAnswerHistorySave();
        s.EachQuestionTypeUserAnswerDataSave();
        s.UserAnswerStatusJudge();
        s.SetEssayCharacterLimitOverNumberList();

        s.SetCreatedAtSaveData();

        s.JsonSave();

        // 前回の破棄
        DestroyMarkerInputPrefab();
        // The new instance starts with the prefab's offsets, so FixScrollPosition below puts back
        // the offsets saved in InitMarker.
        CreateMarkerInputPrefab();

        inputField.text = result;
        this.isBeginDrag = false;

        // スクロール位置を補正する
        FixScrollPosition();        

        inputField.selectionColor = markerTransparent;
        inputField.DeactivateInputField();        
    }

    /// <summary>
    /// スクロール位置をbottom:scrollBottom、top:scrollTopで保存
    /// </summary>
    public void SaveScrollPosition()
    {
        // Records the text rect's bottom and top offsets; FixScrollPosition restores them after
        // the field is recreated.
        scrollBottom = scrollRect.offsetMin.y;
        scrollTop = scrollRect.offsetMax.y;          
    }

    /// <summary>
    /// スクロール位置を補正する
    /// </summary>
    public void FixScrollPosition()
    {
        // The text rect and the caret rect get the same offsets so the caret stays aligned with
        // the restored text; x offsets are set to 0.
        scrollRect.offsetMin = new Vector2(0, scrollBottom);         
        scrollRect.offsetMax = new Vector2(0, scrollTop);

        caretRect.offsetMin = new Vector2(0, scrollBottom);         
        caretRect.offsetMax = new Vector2(0, scrollTop);      
    }

    /// <summary>
    /// マーキングされた文章の開始終了位置取得
    /// </summary>
    private void MarkerPositionSet()
    {
        // Equal anchor and focus mean no selection and give 0..0. Otherwise the smaller index is
        // the start: anchor 12 and focus 5 give 5..12.
        if(inputFieldSelectionAnchorPosition == inputFieldSelectionFocusPosition)
        {
            start_position = 0;
            end_position = 0;
            return;
        }

        // マーキングは左から右へ行われるが，right to left への対策
        if(inputFieldSelectionAnchorPosition < inputFieldSelectionFocusPosition)
        {
            start_position = inputFieldSelectionAnchorPosition;
            end_position = inputFieldSelectionFocusPosition;
        }
        else  // right to left
        {
            start_position = inputFieldSelectionFocusPosition;
            end_position = inputFieldSelectionAnchorPosition;
        }
    }

    /// <summary>
    /// 以前タグを流し込んでいる場合のIndex補正
    /// </summary>
    /// <param name="list">.</param>
    /// <returns>補正後のリスト.</returns>
    private List<MarkerUserInput> FixPos(List<MarkerUserInput> list)
    {
        // Shifts the i-th range (0-based) by i times the combined tag length, since each earlier
        // range puts one tag_front and one tag_back before it. The list must be sorted by start
        // and non-overlapping. New objects are returned; the input is unchanged.
        List<MarkerUserInput> list2 = new List<MarkerUserInput>(); 
        int i = 0;

        int sumTagLength = this.tag_front.Length +  this.tag_back.Length;

        foreach (MarkerUserInput m in list)
        {
            MarkerUserInput clone = new MarkerUserInput();
            clone.start_position = m.start_position + (sumTagLength * i);
            clone.end_position = m.end_position +  (sumTagLength * i);

            list2.Add(clone);

            i++;
        }

        return list2;
    }

    /// <summary>
    /// 正解の数を取得
    /// </summary>
    /// <returns>正解の数.</returns>
    public int GetAnswerNum()
    {
        // Counts model answers; Judge compares against MarkerModelTagCount instead.
        int result = manager.MarkerModelAnswerTexts.Count();
        return result;
    }

    /// <summary>
    /// マーカの選択を取り消すために開始位置、終了位置を0に捨て置く．
    /// </summary>
    public void ResetPos()
    {
        // Clears only the computed range; the stored anchor and focus fields keep their values.
        start_position = 0;
        end_position = 0;
    }

    /// <summary>
    /// マーカー解答の正誤を判定する
    /// </summary>
    public void Judge()
    {
        // CurrentQuestionIndex is treated as 1-based. A model answer scores when some user range
        // fully contains it; a gap scores when some user range reaches inside it or covers it. The
        // answer is right only if the model matches equal MarkerModelTagCount and no gap scores.
        int i = manager.CurrentQuestionIndex - 1;
        List<MarkerUserInput> userMarkPositions = markerUserInputs; // ユーザのマーキングしたタグの位置リスト
        List<QuestionMarkerModelAnswerText> modelAnswers = manager.MarkerModelAnswerTexts;

        /**
         * 複数選択肢はどこかに一緒に記載されていることがあるので，部分一致判定
         */
        // 採点１：scores[0][0](modelの数に一致する数)
        int modelMatchnum = 0;
        foreach(QuestionMarkerModelAnswerText modelanswer in modelAnswers) // 模範解答
        {
            foreach (MarkerUserInput userInput in userMarkPositions) // ユーザ解答
            {
                // Example: user 4..20 contains model 6..10 (4 <= 6 and 10 <= 20); user 7..20 does
                // not, since it starts after 6.
                bool p = userInput.start_position <= modelanswer.model_answer_start_position;
                bool q = modelanswer.model_answer_end_position <= userInput.end_position;
                if (p && q) {  // 範囲の小さい正解の文字列が、範囲の大きいマーカーに囲まれたら
                    modelMatchnum += 1; // 加点 
                    break;      // その範囲において，これ以上の加点は無視をし，次の模範解答の位置を獲得する．
                }
            }
        }

        // 採点２：scores[0][1]( 模範解答以外を選択したマーカーが全く囲まれていない )
        int otherMatchnum = 0;
        foreach(MarkerIncorrectPosition errorPosition in incorrectPositionList) // その他解答
        {
            foreach (MarkerUserInput userInput in userMarkPositions) // ユーザ解答
            {
                // p: user start strictly inside the gap; q: user end strictly inside; r: user
                // range covers the whole gap. Touching a gap edge does not count: gap 0..5 with
                // user 5..9 fails all three, while user 3..9 meets p.
                bool p = userInput.start_position > errorPosition.start_position && userInput.start_position < errorPosition.end_position;
                bool q = userInput.end_position > errorPosition.start_position && userInput.end_position < errorPosition.end_position;
                bool r = userInput.start_position <= errorPosition.start_position && !(errorPosition.end_position  > userInput.end_position);
                if (p || q || r) {  // 不正解の範囲にマーカーがかかっていたら
                    otherMatchnum += 1; // 採点１を改変し，加点で扱う．
                    break;      // その範囲において，これ以上の加点は無視し，次の不正解範囲へ進む．
                }
            }
        }

        // 模範解答の一致数がタグ数と等しく，かつ，不正解範囲への該当が0の時のみ正解
        if(modelMatchnum == manager.MarkerModelTagCount && otherMatchnum == 0)
        {            
            // Only slot [0][0] of this question's result row is set here.
            manager.JudgementResultList[i][0][0] = true;
        }
        else
        {
            manager.JudgementResultList[i][0][0] = false;
        }
    }

    /// <summary>
    /// ユーザの適用したTagの位置を取得
    /// </summary>
    /// <returns>.</returns>
    public List<MarkerUserInput> GetAnswerTagPos(string text)
    {
        // Recovers ranges in untagged positions by finding the first tag_front and first tag_back,
        // recording them and removing both tags before the next pass; the loop ends when no
        // tag_front remains. Example with F the length of tag_front: "ab", tag_front, "cd",
        // tag_back, "e" gives start 2 and end 2+F+2-F = 4, leaving "abcde", where 2..4 covers
        // "cd".
        string target = text;
        List<MarkerUserInput> userInputs = new List<MarkerUserInput>();
        
        // 開始タグの検索開始位置
        int index = 0;
        // 終了タグの検索開始位置
        int index2 = 0;
        while (target.IndexOf(tag_front, 0) >= 0) {
            MarkerUserInput userInput = new MarkerUserInput();
            userInput.start_position = target.IndexOf(tag_front, index);
            userInput.end_position = target.IndexOf(tag_back, index2) - tag_front.Length;                       
            target = target.Remove(userInput.start_position, tag_front.Length);
            // end_position is already counted without tag_front, so the closing tag is removed at
            // that index.
            target = target.Remove(userInput.end_position,tag_back.Length);         // 置き換えた文章では始点がindex2変化
            
            userInputs.Add(userInput);
        }
        return userInputs;
    }

    /// <summary>
    /// Returns the question to its unmarked state: a new field with the plain passage, an empty
    /// range list and every entry of this question's first result row set to false, then saved.
    /// </summary>
    public void Reset()
    {
        DestroyMarkerInputPrefab();       // マーカー入力プレハブの破棄        
        CreateMarkerInputPrefab();        // マーカー入力プレハブの生成
        
        manager.UserMarkerText = manager.MarkerText;
        inputField.text = manager.UserMarkerText;
        this.markerUserInputs = null;
        // 判定結果リストの初期化
        this.markerUserInputs = new List<MarkerUserInput>();
        // 判定結果の初期化
        int i = manager.CurrentQuestionIndex - 1;
        for (int j = 0; j < manager.JudgementResultList[i][0].Count; j++)  manager.JudgementResultList[i][0][j] = false;

        SaveSetting s = FindObjectOfType<SaveSetting>();
        s.AutoSave();
        s.UserAnswerHistorySave();
    }

    /// <summary>
    /// modelanswerとotheranswerから正解のマーカーのpositionをMarkerCorrectPositionに格納する．
    /// 返却値:List<MarkerCorrectPosition>
    /// </summary>
    private List<MarkerCorrectPosition> SetMarkerCorrectPosition(List<QuestionMarkerModelAnswerText> list1, List<QuestionMarkerOtherAnswerText> list2)
    {
        // Model and other answer ranges are pooled, sorted by start and pruned of ranges inside
        // their predecessor, then touching ranges are joined until none touch. Example: 0..5,
        // 5..9, 9..12 become 0..9, 9..12 after one pass and 0..12 after the second, when
        // ExistDuplicationValueInArray returns false.
        List<MarkerCorrectPosition> markerCorrectPositions = new List<MarkerCorrectPosition>();
        int i = 0;
        
        foreach(QuestionMarkerModelAnswerText questionMarkerModelAnswerText in list1)
        {
            markerCorrectPositions.Add(new MarkerCorrectPosition());
            markerCorrectPositions[i].start_position = questionMarkerModelAnswerText.model_answer_start_position;
            markerCorrectPositions[i].end_position = questionMarkerModelAnswerText.model_answer_end_position;
            i++;
        }

        foreach(QuestionMarkerOtherAnswerText questionMarkerOtherAnswerText in list2)
        {
            markerCorrectPositions.Add(new MarkerCorrectPosition());
            markerCorrectPositions[i].start_position = questionMarkerOtherAnswerText.other_answer_start_position;
            markerCorrectPositions[i].end_position = questionMarkerOtherAnswerText.other_answer_end_position;
            i++;
        }

        // markerCorrectPositions を start_position の昇順にソート
        markerCorrectPositions.Sort(
            delegate(MarkerCorrectPosition a, MarkerCorrectPosition b) {
                return a.start_position - b.start_position;
            }
        );
        
        markerCorrectPositions = RemoveNectRangeContainsObjectList(markerCorrectPositions);

        List<MarkerCorrectPosition> dstList = new List<MarkerCorrectPosition>();

        // 新しいリストを作成し（重複無し）、ループすることでend_positionとstart_positionの値を揃える。
        dstList = NewMarkerCorrectPositionList(markerCorrectPositions);
        while (true) {
            if (ExistDuplicationValueInArray(dstList) == false) {
                break;
            }
            dstList = NewMarkerCorrectPositionList(dstList);
        }

        return dstList;
    }

    /// <summary>
    /// markerCorrectPositions型からMarkerIncorrectPosition型を生成
    /// </summary>
    private List<MarkerIncorrectPosition> SetMarkerIncorrectPosition(List<MarkerCorrectPosition> correctPositions)
    {
        // Builds the gaps around the correct ranges: from 0 to the first start if that is not 0,
        // between neighbours, and from the last end to the length of manager.UserMarkerText if
        // they differ. Example: correct 3..6 and 8..10 with length 15 give 0..3, 6..8 and 10..15.
        // An empty input gives an empty list.
        List<MarkerIncorrectPosition> positions = new List<MarkerIncorrectPosition>();
        int i = 0;

        if(correctPositions.Count > 0)
        {
            for (int k = 0; k < correctPositions.Count; k++) {
                if (k == 0 && correctPositions[k].start_position != 0) {
                    positions.Add(new MarkerIncorrectPosition());
                    positions[i].start_position = 0;
                    positions[i].end_position = correctPositions[k].start_position;
                    i++;
                }
                if (k >= 1) {
                    positions.Add(new MarkerIncorrectPosition());
                    positions[i].start_position = correctPositions[k-1].end_position;
                    positions[i].end_position = correctPositions[k].start_position;
                    i++;
                }
            }
            if (correctPositions[correctPositions.Count-1].end_position != manager.UserMarkerText.Length) {
                positions.Add(new MarkerIncorrectPosition());
                positions[i].start_position = correctPositions[correctPositions.Count-1].end_position;
                positions[i].end_position = manager.UserMarkerText.Length;
            }

            // start_position の昇順にソート
            positions.Sort(
                delegate(MarkerIncorrectPosition a, MarkerIncorrectPosition b) {
                    return a.start_position - b.start_position;
                }
            );

            // 開始終了位置が逆転している場合，入れ替える
            foreach(MarkerIncorrectPosition p in positions)
            {
                // A gap comes out reversed when a range ends past the next one's start, as 0..10
                // and 5..12 give 10..5; swapping makes it 5..10 so start <= end for Judge.
                if(p.start_position > p.end_position)
                {
                    int tempStart = p.end_position;
                    int tempEnd = p.start_position;
                    p.start_position = tempStart;
                    p.end_position = tempEnd;
                }
            }
        }

        return positions;
    }


    /// <summary>
    /// 終了位置と次の開始位置が一致する組が残っているかを判定する
    /// </summary>
    /// <param name="correctPositions">開始終了位置付きのマーカー一覧（模範解答割当済）.</param>
    /// <returns>一致する組があればtrue.</returns>
    private bool ExistDuplicationValueInArray(List<MarkerCorrectPosition> correctPositions) {
        // Returns true as soon as some range ends exactly where the next one starts; lists with
        // fewer than two items give false.
        bool result = false;
        bool jumpFlag = false;

        if (correctPositions.Count - 1 > 0) {
            for (int m = 0; m < correctPositions.Count - 1; m++) {
                if (jumpFlag) {
                 jumpFlag = false;
                } else {
                    if (correctPositions[m].end_position == correctPositions[m+1].start_position) {
                        result = true;
                        break;
                    }
                }
            }
        } else {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// 開始終了位置に含んでいる正解のマーキングを開始終了位置リストから除外する．
    /// 一部になっているのは，改行が存在するため，分割してマーキングされているため．
    /// 処理自体は当たり前だが，正解マーカーが他部に内包される場合，減らす．
    /// </summary>
    /// <param name="correctPositions">modelanswerとotheranswerにあるマーカーの配列.</param>
    /// <returns>計算済みの配列を返す．</returns>
    private List<MarkerCorrectPosition> RemoveNectRangeContainsObjectList(List<MarkerCorrectPosition> correctPositions) {
        // Compares each range only with the one directly after it and removes that one when it
        // lies inside; the list passed in is changed in place. Example: 0..10 followed by 2..4
        // drops 2..4.
        if(correctPositions.Count > 0)
        {
            for (int j = 0; j < correctPositions.Count; j++) {
                if (j < correctPositions.Count - 1) {
                    if (correctPositions[j].start_position <= correctPositions[j+1].start_position &&
                        correctPositions[j].end_position >= correctPositions[j+1].end_position) {
                            correctPositions.RemoveAt(j+1);
                    }
                }
            }
        }
        return correctPositions;
    }

    /// <summary>
    /// SetMarkerCorrectPositionでソートし終えた後，
    /// 終了位置と次の開始位置が一致する隣り合った位置を一つに結合し，
    /// 新しいリストとして登録する．
    /// </summary>
    /// <returns>結合後の開始終了位置リスト.</returns>
    /// <param name="correctPositions">Correct positions.</param>
    private List<MarkerCorrectPosition> NewMarkerCorrectPositionList(List<MarkerCorrectPosition> correctPositions) {
        // One pass joins a range with its successor when its end equals the next start, then skips
        // that successor via jumpFlag. A chain of three therefore needs a second pass, which
        // SetMarkerCorrectPosition repeats until nothing touches. An empty list is returned as is.
        List<MarkerCorrectPosition> dstList = new List<MarkerCorrectPosition>();
        List<MarkerCorrectPosition> tempList = new List<MarkerCorrectPosition>();

        bool jumpFlag = false;
        int j = 0;

        if(correctPositions.Count > 0)
        {
            for (int i = 0; i < correctPositions.Count; i++) {
                if (jumpFlag == true) {  // 一つ飛ばし
                    jumpFlag = false;
                } else {
                    if (i < correctPositions.Count - 1) {
                        if (correctPositions[i].end_position == correctPositions[i+1].start_position) {
                            dstList.Add(new MarkerCorrectPosition());
                            dstList[j].start_position = correctPositions[i].start_position;
                            dstList[j].end_position = correctPositions[i+1].end_position;
                            j++;
                            jumpFlag = true;
                        } else {
                            dstList.Add(new MarkerCorrectPosition());
                            dstList[j].start_position = correctPositions[i].start_position;
                            dstList[j].end_position = correctPositions[i].end_position;
                            j++;
                        }
                    } else {
                      dstList.Add(new MarkerCorrectPosition());
                      dstList[j].start_position = correctPositions[i].start_position;
                      dstList[j].end_position = correctPositions[i].end_position;
                      j++;
                    }
                }
            }
        } else {
            dstList = correctPositions;
        }
        return dstList;
    }

    /// <summary>
    /// 文末改行が解答情報に含まれている際の対策
    /// </summary>
    /// <returns>The user inputs list.</returns>
    /// <param name="userInputs">User inputs.</param>
    private List<MarkerUserInput> NewUserInputsList(List<MarkerUserInput> userInputs) {
        // Keeps only ranges with start < end and joins a range with the next when it ends where
        // the next starts, or ends on a newline index and the next starts one later; && binds
        // tighter than ||, so the newline test applies only to the +1 case. Example: 2..7 with a
        // newline at 7 and 8..12 become 2..12, and the joined successor is skipped.
        List<MarkerUserInput> dstList = new List<MarkerUserInput>();

        bool jumpFlag = false;

        if(userInputs.Count > 0)
        {
            for (int j = 0; j < userInputs.Count; j++) {

                if (jumpFlag == true) {  // 一つ飛ばし
                    jumpFlag = false;
                } else {
                    if (userInputs[j].start_position < userInputs[j].end_position) {
                        if (j < userInputs.Count - 1) {
                            if (newLinePositionList.Contains(userInputs[j].end_position) &&
                                userInputs[j].end_position + 1 == userInputs[j + 1].start_position ||
                                userInputs[j].end_position == userInputs[j + 1].start_position) {    // 改行を挟んでいる(文末・文中)

                                dstList.Add(new MarkerUserInput());
                                dstList.Last().start_position = userInputs[j].start_position;
                                dstList.Last().end_position = userInputs[j + 1].end_position;
                                jumpFlag = true;
                            } else {
                                dstList.Add(new MarkerUserInput());
                                dstList.Last().start_position = userInputs[j].start_position;
                                dstList.Last().end_position = userInputs[j].end_position;
                            }
                        } else {
                            dstList.Add(new MarkerUserInput());
                            dstList.Last().start_position = userInputs[j].start_position;
                            dstList.Last().end_position = userInputs[j].end_position;
                        }
                    }
                }
            }
        } else {
            dstList = userInputs;
        }
        return dstList;
    }

    /// <summary>
    /// 改行を挟んでいる位置を検出．marker.csの文末改行対策
    /// </summary>
    /// <param name="text">Text.</param>
    private void SetNewLinePositionList(string text) {
        // For each j from 0 to the text length inclusive, appends the index of the next
        // Environment.NewLine at or after j, or -1 when none is left; every newline start
        // therefore appears, with repeats. newLinePositionList must already exist, as
        // InithializeMarkerInputFieldValue creates it.
        var newLine = Environment.NewLine;
        string input = text;
        for( int j = 0; j <= input.Length; j++ ) {
            int tempStart = input.IndexOf(newLine, j);
            newLinePositionList.Add(tempStart);
        }
    }

    private void OnDestroy()
    {
        // Drops the references this component holds when it is destroyed.
        this.newLineTagPos = null;
        this.markerUserInputs = null;
        this.newLinePositionList = null;
        this.c = null;
        this.manager = null;
        this.inputField = null;
        this.scrollRect = null;
        this.caretRect = null;
        this.output = null;
        this.result = null;
        this.selected = null;
        this.str = null;
        this.markedText = null;
        this.tag_front = null;
        this.tag_back = null;
        this.markerInputPrefabPath = null;
        this.correctPositionList = null;
        this.incorrectPositionList = null;
        this.MARKER_OBJECT_TAG = null;
    }

}

/// <summary>
/// マーカーが設定している部分の開始終了カーソルの位置
/// </summary>
public class MarkerUserInput
{
    /// <summary>
    /// Half-open range: start_position is the first marked character and end_position is one past
    /// the last, as Substring(start, end - start) in EndMarker uses them.
    /// </summary>
    public int start_position;
    public int end_position;
}

/// <summary>
/// 正解の開始終了カーソルの位置
/// </summary>
public class MarkerCorrectPosition
{
    /// <summary>
    /// Same half-open convention as MarkerUserInput; built by SetMarkerCorrectPosition from model
    /// and other answers.
    /// </summary>
    public int start_position;
    public int end_position;
}

/// <summary>
/// 不正解の開始終了カーソルの位置
/// </summary>
public class MarkerIncorrectPosition
{
    /// <summary>
    /// A gap between correct ranges built by SetMarkerIncorrectPosition; Judge fails an answer
    /// whose marker reaches into one.
    /// </summary>
    public int start_position;
    public int end_position;
}
