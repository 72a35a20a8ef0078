/*
 * Holds the state shared across the answering screens. This covers the identifiers and titles of
 * the chosen workbook, block, chapter, section and term, the combined question JSON, per-question
 * answer, history and grading data for each answer style (pulldown selection, word input, essay,
 * handwriting, drag and drop, marker, free line, tap, connect line), and image, audio and link
 * lookups. Each value sits in a private field with no initializer and is exposed through a
 * property whose getter and setter only read and write that field. Other components must assign a
 * collection before anyone reads it, and a getter hands back the stored instance itself, so
 * changes made through it are seen by every holder. When Unity destroys the object, OnDestroy sets
 * each string, array, list and dictionary property to null, while the int and bool fields keep
 * their last values.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ゲーム起動時に一番最初に読み込まれ、問題データなどの情報を管理するクラス
/// </summary>
public class Manager : MonoBehaviour
{
    // ワークブックID
    private string workBookId;
    // ブロックID
    private string blockId;
    // チャプターID
    private string chapterId;
    // セクションID
    private string sectionId;
    // ターム（小学生か中学生か）
    private string termId;
    // ワークブック名
    private string workbookTitle;
    // ブロック名
    private string blockTitle;
    // チャプター名
    private string chapterTitle;
    // セクション名
    private string sectionTitle;
    // タイトル名
    private string termTitle;
    // 解答プレビューで使用 答え合わせファイル名
    private string answerDataFileName;
    // 解答プレビューで使用 答え合わせファイルのデータ
    private string answerDataJson;
    // 問題バンドルがオリジナルかどうか
    private bool isOriginalQuestionBundle;
    // アクティビティログに送る回答状態文字列
    private string sendSaveData;
    // 確認画面表示判定フラグ（true: 表示, false: 非表示）
    private bool reviewDisplayFlag;
    // 解答プレビュー画面フラグ（true: 表示, false: 非表示）
    private bool previewAnswerDisplayFlag;
    // 一時保存で使用するインデックスリスト
    private List<int> saveIndexes;
    // 全問題のJSONを結合した文字列
    private string questionJsonStr;
    // 問題バンドルIDを連結した文字列
    private string questionBundleId;
    // 問題ID1つ分のデータ設定履歴インデックス
    private int[] currentHistoryIndex;
    // 問題確認画面の不要な問題（未正解もしくは未入力の小問が何かしら含まれる場合で、小問の正解情報）を排除するかの判定フラグ（true: 排除する、false: 排除しない）
    private bool dropFlag;
    // 問題の数
    private int questionCount;
    // 問題の解答タイプ
    private string questionType;
    // 問題の解答タイプ（複数形態問題で使用。）
    private string[] questionTypes;
    // 小設問に対してランダムや昇順で答えの配置を行うかの判定（"desc":ランダム、"asc":昇順）
    private string questionSortOrder;
    // 設問ごとのポップアップメッセージ詳細のリスト
    private List<string> contactColumnPopupTitle;
    // 設問ごとのポップアップメッセージのリスト
    private List<PopupMessage> contactColumnPopupMessage;
    // 問題文
    private string questionTitle;
    // 設問
    private Description questionText;
    // 解答状態フラグ（true: 解答状態、false: 未解答状態）
    private bool[] flagValues;
    // 見直しチェックフラグ（true: 未チェック、false: チェック済み）
    private bool[] reviewFlagValues;
    // 見直しチェックフラグ（初期状態の見直し状態を保持する。）
    private bool[] unChangedreviewFlags;
    // 問題ごとのリアクション回数（各問題の見直しボタン押し下げ時に加算される。）
    private int[] reactionNumbers;
    // 現在表示している問題のインデックス（データ上のインデックスとなることに注意。）
    private int currentQuestionIndex;
    // 解説内容
    private Dictionary<int, Explanation> explanationList;
    // 回答正誤フラグ（true: 正解、false: 不正解）
    private bool judgeStatus;
    // 問題数表示メニュー用スクロールボタンのクリック回数
    private int questionMenuScrollBtnCount;
    // 採点詳細画面表示フラグ（true：表示状態、false：非表示状態）
    private bool displayGradeResultScreenFlg;
    // モーダルウィンドウ制御フラグ（true：モーダルウィンドウが開いている状態、false：モーダルウィンドウが閉じている状態）
    private bool modalWindowFlag;
    // 各問題ごとの自己採点情報（第１引数：問題のデータ番号, 第２引数：小問番号, 第３引数：boolのリスト[ユーザの採点, ユーザが採点操作を行ったか]）
    private Dictionary<int, Dictionary<int, List<bool>>> selfGradeStatusEachQuestion;
    // 自己採点ボタンの押し下げフラグ
    private bool pushSelfGradeButtonFlag;
    // 自己採点フラグ（フリーライン問題用）
    private bool freelineSelfGradeFlag;
    // 自己採点未提出の問題番号リスト
    private List<int> unscoredProblemNumberList;
    // 採点に関するステータスのフラグ（true：採点済、false：未採点）
    private bool selfGradeStatusFlg;
    // リソースバージョン管理で使用する画像リスト
    private Dictionary<int, string> defaultImageIds;
    // 全画像高さリスト
    private Dictionary<string, float> allImageHeight;
    // 全画像幅リスト
    private Dictionary<string, float> allImageWidth;
    // Resource.Loadで読み込んだ画像数をカウント
    private int sumImageLoadComplete;
    // 問題画像の合計
    private int sumQuestionImageCount;
    // ドラッグ＆ドロップで扱う画像数
    private int sumDragImageCount;
    // ローディングアニメーションの終了フラグ（true: 終了, false: 終了していない）
    private bool loadAnimationFinishFlag;
    // テキスト音声リクエスト開始判定フラグ（true: リクエスト可, false: リクエスト不可）
    private bool requestStartFlag;
    // フッターに表示する画像数
    private int footerImageCount;
    // フッターに表示させる画像のファイル名
    private string[] footerImageNames;
    // フッターに表示させる画像のIDリスト
    private Dictionary<int, List<string>> footerImageIds;
    // フッターに表示させる画像のサムネイルのファイル名
    private string[] footerThumbnailNames;
    // フッターに表示させる画像サムネイルのURL
    private string[] footerThumbnailUrls;
    // フッターに表示させる画像キャプション
    private string[] footerImageCaptions;
    // 選択中の画像番号
    private int selectedImage;
    // 画像の現在のスケールレート
    private int scalingRateIndex;
    // 画像の拡大縮小率配列
    private float[] scalingRate;

    // ユーザの回答状況（true: 回答済、false: 未回答）
    private bool[] userAnswerStatus;
    // 問題ごとに小問がすべて答えあわせ済みかを判定するフラグ（true: 答え合わせ済み、false: 答え合わせ済みでない）
    private bool[] isAllSmallQuestionAnswer;
    // 表示可能な設問かの判定リスト（条件付き問題用）（true: 表示可能、false: 表示不可）
    private List<bool> userDisplayQuestion;

    // 択一式文字列選択系問題パズル部分の答えの種類（0: ランダム、1: 漢字、2:数字、3:カタカナ、4:ひらがな、5: アルファベット）
    private Dictionary<int, Dictionary<int, string>> answerTypeList;

    // 解答プルダウンボタン内のテキスト数
    private int selectedLabelCount;
    // 解答プルダウンボタン内のテキストリスト
    private string[] selectedLabels;
    // 各パターンごとの模範解答リスト 最大8つあるので、リスト[8][n個のリスト]
    private Dictionary<int, string[]> selectedModelAnswers;
    // 表示する回答プルダウンボタンの制限リスト
    private Dictionary<int, int> selectedLimit;
    // 回答プルダウンの個数
    private Dictionary<int, int> selectedAnswerLength;
    // ユーザの解答テキスト一覧（第1引数：問題ID、第2引数：小問ID、第3引数：回答テキストリスト）
    private Dictionary<int, List<List<string>>> eachUserSelectedAnswers;
    // 各問題ごとのラベルテキスト配列リスト
    private Dictionary<int, List<string[]>> eachSelectedLabels; //（第1引数：問題ID、第2引数：小問ID、第3引数：回答テキストリスト）
    // 各問題ごとのパターン数
    private Dictionary<int, List<int>> patternLength;
    // 各パターンごとの模範解答配列
    private Dictionary<int, List<List<List<string>>>> eachSelectedModelAnswers;
    // 各問題ごとのパターンごとの回答部分の計算用
    private Dictionary<int, int[]> eachSelectedLimit;
    // 条件付き問題の言語、算数の切り替え設定
    private List<string> branchQuestionName;
    // 各問題ごとのパターンごとの回答部分の個数
    private Dictionary<int, int[]> eachSelectedLabelCount;
    // 各問題ごとのパズル式選択式問題の片方に誤りがあることを考慮したリスト（第1引数：問題のID、第2引数：小問番号、[0]パターンごとの左解答、[1]パターンごとの右解答、[2]パターンごとの左表記フラグ、[3]パターンごとの右表記フラグ）
    private Dictionary<int, List<List<string[]>>> eachAnswerSpellingInconcistencies;
    // 各問題ごとの単語表示用リスト
    private Dictionary<int, List<string>> wordModelAnswerDisplayText;
    // 各問題ごとの単語入力フィールドの文字数指定リスト
    private Dictionary<int, int> wordInputFieldLength;
    // 現在、選択している単語フィールドの番号
    private int currentSelectWordInputField;
    // 単語入力フィールドに入力できる最大文字数
    private int wordMaxCharacter;
    // ユーザの単語入力フィールド内の文字列リスト
    private Dictionary<int, string[]> wordUserAnswers;
    // 各単語問題ごとの説明文表示用キャプションリスト
    private Dictionary<int, List<string>> wordAnswerCaptions;
    // 各単語問題ごとの中身タブの説明文
    private Dictionary<int, string[]> wordAnswerInside;
    // 各単語問題ごとの外見タブの説明文
    private Dictionary<int, List<string>> wordAnswerOutside;
    // 各問題ごとの単語遊びのお題リスト
    private Dictionary<int, List<WordTexts[]>> wordModelAnswers;
    // 中身タブで表示させる説明文
    private Dictionary<int, List<string>> wordInsideAnswerDescription;
    // 問わない文字列のリスト
    private Dictionary<int, bool[]> noPerticularFlag;
    // 問わない文字列のグループ番号リスト
    private Dictionary<int, List<int[]>> noPerticularGroup;
    // 文字数が違った場合の正解部分を示したリスト
    private Dictionary<int, List<int>> wordCorrectGroupIndex;
    // いずれの文字列でも正解のフラグ
    private Dictionary<int, bool> anotherAnswerFlag;
    // 各記述式問題ごとの解答欄の文字数指定リスト
    private Dictionary<int, List<int>> eachEssayMaxCharacter;
    // 現在記述解答欄が選択状態かのフラグ
    private int currentSelectEssayInputField;
    // 記述解答欄の列数指定（添え字: 問題のID, 値: 記述解答欄の列数）
    private int answerColumnCount;
    // 記述解答欄の解答数指定（添え字: 問題のID, 値: 記述解答欄の解答数）
    private Dictionary<int, int> essayAnswerLength;
    // ユーザの記述解答欄の入力した解答テキスト一覧（第1引数：問題ID、第3引数：回答テキストリスト）
    private Dictionary<int, string[]> essayUserAnswers;
    // 各記述解答欄の解答アリスト（第1引数：問題のID）
    private Dictionary<int, List<string>> essayModelAnswers;
    // 記述問題で文字数超過時の通知メッセージを設定したリスト
    private List<int> essayCharacterLimitOverNumberList;
    // 解答入力方法の判定
    private string answerInputMethod;
    // 解答入力方法（キーボード・描く）の設定（true: 文字認識操作を行わない、false: 文字認識操作を行う）
    private Dictionary<int, string> characterRecognitionType;
    // 各問題の草稿欄の有無を設定
    private bool hasMemo;
    // 設問の予備スペースをユーザが描いた点を保存
    private Dictionary<int, Dictionary<int, List<Vector2>>> memoUserPoints;
    // 設問欄の各部位の表示設定
    private QuestionWritingField questionWritingTitleAndText;
    // 設問欄の書式枠の有無を設定
    private bool hasQuestionWritingField;
    // 設問の書式枠をユーザが描いた点を保存
    private Dictionary<int, Dictionary<int, List<Vector2>>> questionWritingUserPoints; // (第1引数：問題のID、第2引数：小問インデックス、第3引数：ユーザが描いた点の情報)
    // 設問の書式枠をユーザが描いた画像を保存
    private Dictionary<int, WritingImage> questionWritingUserImages;
    // 各ペンごとの描く量
    private int penCount;
    // 描く色の設定
    private int currentLineColor;

    // 現在ドラッグ中かのフラグ
    private bool dragPanelFlag;
    // 問題で使用する画像の総数
    private int dragDropAnswerCount;
    // 各問題数ごとの画像の数
    private int dragImageCount;
    // 各問題ごとの画像IDを格納しておく変数
    private Dictionary<int, List<string>> dragImageIds;
    // オブジェクトのキャプションを格納するリスト
    private string[] dragObjCaption;
    // 各設問番号ごとの正解とユーザ解答のリストを管理
    private List<List<int>> eachDropPanelIndexesList;
    // 各問題ごとのドラッグ＆ドロップで動かした履歴テキストリスト
    private Dictionary<int, List<List<List<int>>>> eachDragDropUserAnswerHistories;
    // ドラッグ＆ドロップのダミーの位置が正解かどうか(もしダミー要素が正解になっていたらフラグをtrueにして保持)
    private List<List<bool>> eachDragDropDummyFlagList;
    // ドラッグ＆ドロップのサイズ指定リスト（正解と不正解両方に適用するので配列１つだけ）
    private float[] dropPanelWidth;
    /// <summary>
    /// Height of each drop panel, kept beside dropPanelWidth so that one index across the two
    /// arrays describes one panel. The setters accept any array, so code that fills one must give
    /// the other at least as many entries, or reading a shared index throws
    /// IndexOutOfRangeException.
    /// </summary>
    private float[] dropPanelHeight;
    // ドラッグ＆ドロップのパネル生成指定リスト
    private float[] dropPanelTransformX;
    /// <summary>
    /// Y position of each drop panel, read by index alongside dropPanelTransformX. Reading panel 2,
    /// for example, needs both arrays to hold at least three entries, since X comes from one array
    /// and Y from the other.
    /// </summary>
    private float[] dropPanelTransformY;

    // 問題で使用する画像の総数（ダミー）
    private int dummyDragDropAnswerCount;
    /// <summary>
    /// Width of each dummy drop panel, held apart from dropPanelWidth, so an index into the dummy
    /// arrays says nothing about the regular panels and the two groups may differ in length.
    /// </summary>
    private float[] dummyDropPanelWidth;
    /// <summary>
    /// Height of each dummy drop panel, paired by index with dummyDropPanelWidth in the same way as
    /// the regular size arrays.
    /// </summary>
    private float[] dummyDropPanelHeight;
    // ドラッグ＆ドロップのパネル生成指定リスト（ダミー）
    private float[] dummyDropPanelTransformX;
    /// <summary>
    /// Y position of each dummy drop panel; with dummyDropPanelTransformX it gives one coordinate
    /// pair per index, independent of the regular position arrays.
    /// </summary>
    private float[] dummyDropPanelTransformY;

    // 現在DragElements.csないで参照されているインデックス番号
    private int currentDragPanelIndex;
    // 一度ドロップ要素を移動させればtrue
    private bool isDraggedMultipleTimes;
    // 回答判定に使用するリスト
    private List<List<int>> answerDropPanelIndexList;
    /// <summary>
    /// Dummy counterpart of answerDropPanelIndexList, kept as its own nested list so that dummy
    /// entries never mix into the index lists for the regular drop panels.
    /// </summary>
    private List<List<int>> answerDummyDropPanelIndexList;
    // 現在参照されているドロップ要素にドラッグ要素が格納されているかのフラグ
    // true（格納されている）、false（格納されていない）
    private int currentDropAnswerPanelIndex;

    // マーカー引く系問題
    // マーカー問題のテキスト
    private string markerText;
    // ユーザがマーカーを引いたテキスト
    private string userMarkerText;
    // 模範解答テキスト
    private List<QuestionMarkerModelAnswerText> markerModelAnswerTexts;
    // 他の解答テキスト
    private List<QuestionMarkerOtherAnswerText> markerOtherAnswerTexts;
    // マーカーを引いた範囲の保持
    private List<MarkerUserInput> markerUserInputs;
    // 改行タグ挿入位置
    private List<int> newLineTagPos;
    // 各問題ごとのマーカー問題で置いたマーカーを格納するリスト
    private Dictionary<int, List<string>> eachMarkerUserAnswerHistories;
    // 模範解答テキストから読み取ったタグ数
    private int markerModelTagCount;
    // フリーライン問題のペンの色一覧
    private List<string> penColor;

    // フリーライン問題の答え記入解答欄の個数
    private int freelineAnswerFieldCount;
    // フリーライン問題の正解のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：１個のフリーライン解答欄の線を構成する辞書型で保持している座標リスト数）
    private List<List<Vector2>> freelineModelAnswersPoints;
    // フリーライン問題でユーザが各辞書型で保持している座標リスト数リスト（一時保存を行った際にポイント座標情報から問題の解答を復元するために、最新の解答の状態を保持する。）
    private Dictionary<int, List<Vector2>> freelineUserAnswerPoints;
    // 設問で使用している線の見本と解答欄の指定（add,remove,none（そのまま））
    private Dictionary<int, string> lineType;
    // 各問題ごとのユーザがフリーライン問題を操作した履歴リスト
    private Dictionary<int, List<List<List<Vector2>>>> eachFreelineUserAnswerHistories;
    // 通過点の正誤判定の履歴を記録
    private List<List<Vector2>> eachPassingPoints;
    // 通過点の正誤判定結果
    private List<bool> isPassingPointJudge;
    // 描いた線の方向が正しいかもチェックを行うフラグ
    private bool[] ignoreLineDirectionFlag;
    // 模範解答フリーライン１本ごとの髪の毛数（作成画面・問題画面双方で使用するため配列に格納）
    private int[] freelineModelLinesWeight;
    // 通過点の当たり判定の大きさ
    private int[] passingPointShapeSizes;
    // フリーライン問題の正解のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：通過点の１個のフリーライン解答欄の中央座標）
    private List<List<Vector2>> correctShapeCenterPoints;
    // フリーライン問題の正解のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：通過点の１個のフリーライン解答欄の当たり判定の大きさ）
    private List<List<Vector2>> correctShapeSizes;
    // フリーライン問題の正解のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：１個のフリーライン解答欄の線を構成する辞書型で保持している座標リスト数）
    private List<List<List<Vector2>>> correctShapePoints;
    // フリーライン問題の誤答のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：通過点の１個のフリーライン解答欄の中央座標）
    private List<List<Vector2>> incorrectShapeCenterPoints;
    // フリーライン問題の正解のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：通過点の１個のフリーライン解答欄の当たり判定の大きさ）
    private List<List<Vector2>> incorrectShapeSizes;
    // フリーライン問題の誤答のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：１個のフリーライン解答欄の線を構成する辞書型で保持して
    // いる座標リスト数）
    private List<List<List<Vector2>>> incorrectShapePoints;
    // フリーライン問題の通過点となる形の種類
    private List<List<int>> shapeTypesList;

    // タップ解答欄数
    private int tapAnswerFieldCount;
    // 丸の数（正解）
    private int[] tapModelAnswerCount;
    // 丸の数（最大）
    private int[] tapMaxLimit;
    // タップ解答欄の座標
    private List<List<Vector2>> tapUserAnswers;
    // 各設問ごとのターゲット座標リストを管理
    private Dictionary<int, List<List<Vector2>>> tapUserAnswerEachQuestion;
    // 各問題ごとのタップ丸付け問題の履歴リスト
    private Dictionary<int, List<List<List<Vector2>>>> eachTapUserAnswerHistories;
    // 丸の数（表示）
    private int[] tapCircleCount;
    // タップ解答欄数
    private float[] tapUserAnswerRadius;
    // 丸の正解数
    private int[] tapCorrectCount;
    // 丸の正解判定
    private List<List<List<bool>>> tapAnswerResult;

    // つなげ線問題（択一式）
    // つなげ線選択元テキスト
    private Dictionary<int, string> connectLineUpperTexts;
    // つなげ線選択先テキスト
    private Dictionary<int, string> connectLineLowerTexts;
    // つなげ線問題（択一式）
    // つなげ線判別パネル数
    private int connectLineAnswerFieldCount;
    // つなげ線判別パネル総数（判別パネル数×２倍）
    private int connectLinePanelCount;
    // つなげ線組み合わせ数
    private int connectLineCombinationNum;
    // つなげ線判別パネルの形
    private int[] connectLineRowType;
    // ドラッグ＆ドロップの関連付けを行うID設定
    private string[] connectLineRelationId;
    // つなげ線選択元画像
    private Dictionary<int, Dictionary<int, string>> connectLineUpperImageIds;
    // つなげ線選択先画像
    private Dictionary<int, Dictionary<int, string>> connectLineLowerImageIds;
    // つなげ線ユーザ回答（上段）
    private List<int> connectLineUserAnswersTopRow;
    // つなげ線回答（下段）
    private List<int> connectLineUserAnswersBottomRow;
    // 各問題ごとのつなげ線（上段行）履歴テキストリスト
    private Dictionary<int, List<List<int>>> eachConnectTopUserAnswerHistories;
    // 各問題ごとのドラッグ＆ドロップで動かした履歴テキストリスト
    private Dictionary<int, List<List<int>>> eachConnectBottomUserAnswerHistories;
    // 現在表示している問題のつなげ線（上段行）履歴テキストリスト
    private Dictionary<int, List<int>> connectLineUserAnswerTopEachQuestion;
    // 現在表示している問題のつなげ線（上段行）履歴テキストリスト
    private Dictionary<int, List<int>> connectLineUserAnswerBottomEachQuestion;
    // 上段部分に配置されているボタンを参照するためのゲームオブジェクト
    private Dictionary<int, GameObject> topRowButtons;
    // 下段部分に配置されているボタンを参照するためのゲームオブジェクト
    private Dictionary<int, GameObject> bottomRowButtons;
    // 最後にタップした、つなげ線回答欄上段のリファレンス番号
    private int selectedTopRowValue;
    // 最後にタップした、つなげ線回答欄下段のリファレンス番号
    private int selectedBottomRowValue;

    // 各問題の小問ごとのプレイヤー解答情報（なお、第１引数：数小問で小問を構成する場合は0固定、第２引数：プレイヤー解答情報）
    private Dictionary<int, Dictionary<int, List<bool>>> judgementResultList;
    // 各問題の小問ごとのプレイヤー解答情報（ドラッグ＆ドロップ汎用）（なお、第１引数：数小問で小問を構成する場合は0固定、第２引数：プレイヤー解答情報）
    private Dictionary<int, Dictionary<int, List<bool>>> dummyDropAnswerResultList;

    // 設問欄の本文に対するモーダルウィンドウ判定フラグ（true: モーダルウィンドウが開いている、false: モーダルウィンドウが閉じている）
    private bool questionTextModalFlag;
    // 答えあわせに関するフラグ（複数形態問題で使用。null: 答え合わせをしていない状態、true: 答え合わせをして、記述問題の自身評価でプレイヤーが正解と判定した状態、false:答え合わせをして、記述問題の自己評価でプレイヤーが正解と判定しなかった状態)
    private bool[] judgeTypes;
    // 答えあわせ不要の判定フラグ（プレイヤー確認画面・採点詳細画面用）（true: 答え合わせ不要, false: 答え合わせ要）
    private bool noJudgeFlag;
    // 答えあわせ不要の判定フラグリスト（複数形態問題集約画面及び解答プレビュー画面用）（true: 答え合わせ不要, false: 答え合わせ要）
    private bool[] noJudgeFlags;
    // 解答入力フィールドの選択状態を示すフラグ(true:選択中、false:非選択中)
    private bool inputFieldSelectFlag;
    // 保存ボタンを押す回数を決める配列(ログ送信用)
    private int[] messageSendCount;

    // 各飛び級配点設定軸数を配列で管理
    private List<int[]> evaluationAxes;
    // 関連ページのリンク先の個数
    private int linksCount;
    // 関連ページのURL
    private string[] links;
    // 関連ページのタイトル
    private string[] linkTitles;
    // 各問題ごとの音声ファイルIDを格納するリスト
    private Dictionary<int, string> audioIds;
    // 各問題ごとの解説画像IDを格納するリスト
    private Dictionary<int, string> explanationImageIds;
    // 設問のグループ化に使用するリスト
    private List<List<int>> questionGroup;
    // 全ての画像ファイルのファイル名と置き場所を保持
    private Dictionary<string, string> allImageUrls;
    // 全ての音声ファイルのファイル名と置き場所を保持
    private Dictionary<string, string> allAudioUrls;

    // ドリルプラネットのブロックごとのリンク
    private string[] drillPlanetlinks;

    // 要素アクセス用プロパティ
    /// <summary>
    /// ワークブックIDを取得および設定
    /// </summary>
    public string WorkBookId { get { return workBookId; } set { workBookId = value; } }
    /// <summary>
    /// ブロックIDを取得および設定
    /// </summary>
    public string BlockId { get { return blockId; } set { blockId = value; } }
    /// <summary>
    /// チャプターIDを取得および設定
    /// </summary>
    public string ChapterId { get { return chapterId; } set { chapterId = value; } }
    /// <summary>
    /// セクションIDを取得および設定
    /// </summary>
    public string SectionId { get { return sectionId; } set { sectionId = value; } }
    /// <summary>
    /// タームIDを取得および設定
    /// </summary>
    public string TermId { get { return termId; } set { termId = value; } }
    /// <summary>
    /// ワークブック名を取得および設定
    /// </summary>
    public string WorkbookTitle { get { return workbookTitle; } set { workbookTitle = value; } }
    /// <summary>
    /// ブロック名を取得および設定
    /// </summary>
    public string BlockTitle { get { return blockTitle; } set { blockTitle = value; } }
    /// <summary>
    /// チャプター名を取得および設定
    /// </summary>
    public string ChapterTitle { get { return chapterTitle; } set { chapterTitle = value; } }
    /// <summary>
    /// セクション名を取得および設定
    /// </summary>
    public string SectionTitle { get { return sectionTitle; } set { sectionTitle = value; } }
    /// <summary>
    /// タイトル名を取得および設定
    /// </summary>
    public string TermTitle { get { return termTitle; } set { termTitle = value; } }
    /// <summary>
    /// 解答プレビューで使用 答え合わせファイル名を取得および設定
    /// </summary>
    public string AnswerDataFileName { get { return answerDataFileName; } set { answerDataFileName = value; } }
    /// <summary>
    /// 解答プレビューで使用 答え合わせファイルのデータを取得および設定
    /// </summary>
    public string AnswerDataJson { get { return answerDataJson; } set { answerDataJson = value; } }
    /// <summary>
    /// 問題バンドルがオリジナルかどうかを取得および設定
    /// </summary>
    public bool IsOriginalQuestionBundle { get { return isOriginalQuestionBundle; } set { isOriginalQuestionBundle = value; } }

    /// <summary> アクティビティログに送る回答状態文字列を取得および設定 </summary>
    public string SendSaveData { get { return sendSaveData; } set { sendSaveData = value; } }
    /// <summary>
    /// 確認画面表示判定フラグ（true: 表示, false: 非表示）を取得および設定
    /// </summary>
    public bool ReviewDisplayFlag { get { return reviewDisplayFlag; } set { reviewDisplayFlag = value; } }
    /// <summary>
    /// 解答プレビュー画面フラグ（true: 表示, false: 非表示）を取得および設定
    /// </summary>
    public bool PreviewAnswerDisplayFlag { get { return previewAnswerDisplayFlag; } set { previewAnswerDisplayFlag = value; } }
    /// <summary>
    /// 一時保存で使用するインデックスリストを取得および設定
    /// </summary>
    public List<int> SaveIndexes { get { return saveIndexes; } set { saveIndexes = value; } }
    /// <summary>
    /// 全問題のJSONを結合した文字列を取得および設定
    /// </summary>
    public string QuestionJsonStr { get { return questionJsonStr; } set { questionJsonStr = value; } }
    /// <summary>
    /// 問題バンドルIDを連結した文字列を取得および設定
    /// </summary>
    public string QuestionBundleId { get { return questionBundleId; } set { questionBundleId = value; } }
    /// <summary>
    /// 問題ID1つ分のデータ設定履歴インデックスを取得および設定
    /// </summary>
    public int[] CurrentHistoryIndex { get { return currentHistoryIndex; } set { currentHistoryIndex = value; } }
    /// <summary>
    /// 問題確認画面の不要な問題（未正解もしくは未入力の小問が何かしら含まれる場合で、小問の正解情報）を排除するかの判定フラグ（true: 排除する、false: 排除しない）を取得および設定
    /// </summary>
    public bool DropFlag { get { return dropFlag; } set { dropFlag = value; } }
    /// <summary>
    /// 問題の数を取得および設定
    /// </summary>
    public int QuestionCount { get { return questionCount; } set { questionCount = value; } }
    /// <summary>
    /// 問題の解答タイプを設定
    /// </summary>
    public string QuestionType { get { return questionType; } set { questionType = value; } }
    /// <summary>
    /// 問題の解答タイプ（複数形態問題で使用。）を設定
    /// </summary>
    public string[] QuestionTypes { get { return questionTypes; } set { questionTypes = value; } }
    /// <summary>
    /// 小設問に対してランダムや昇順で答えの配置を行うかの判定（"desc":ランダム、"asc":昇順）を取得および設定
    /// </summary>
    public string QuestionSortOrder { get { return questionSortOrder; } set { questionSortOrder = value; } }
    /// <summary>
    /// 設問ごとのポップアップメッセージ詳細のリストを取得および設定
    /// </summary>
    public List<string> ContactColumnPopupTitle { get { return contactColumnPopupTitle; } set { contactColumnPopupTitle = value; } }
    /// <summary>
    /// 設問ごとのポップアップメッセージのリストを取得および設定
    /// </summary>
    public List<PopupMessage> ContactColumnPopupMessage { get { return contactColumnPopupMessage; } set { contactColumnPopupMessage = value; } }
    /// <summary>
    /// 問題文を取得および設定
    /// </summary>
    public string QuestionTitle { get { return questionTitle; } set { questionTitle = value; } }
    /// <summary>
    /// 設問設定
    /// </summary>
    public Description QuestionText { get { return questionText; } set { questionText = value; } }
    /// <summary>
    /// 解答状態フラグ（true: 解答状態、false: 未解答状態）を取得および設定
    /// </summary>
    public bool[] FlagValues { get { return flagValues; } set { flagValues = value; } }
    /// <summary>
    /// 見直しチェックフラグ（true: 未チェック、false: チェック済み）を取得および設定
    /// </summary>
    public bool[] ReviewFlagValues { get { return reviewFlagValues; } set { reviewFlagValues = value; } }
    /// <summary>
    /// 見直しチェックフラグ（初期状態の見直し状態を保持する。）を取得および設定
    /// </summary>
    public bool[] UnChangedreviewFlags { get { return unChangedreviewFlags; } set { unChangedreviewFlags = value; } }
    /// <summary>
    /// 各問題ごとのリアクション回数（各問題の見直しボタン押し下げ時に加算される。）を取得および設定
    /// </summary>
    public int[] ReactionNumbers { get { return reactionNumbers; } set { reactionNumbers = value; } }
    /// <summary>
    /// 現在表示している問題のインデックス（データ上のインデックスとなることに注意。）を取得および設定
    /// </summary>
    public int CurrentQuestionIndex { get { return currentQuestionIndex; } set { currentQuestionIndex = value; } }
    /// <summary>
    /// 解説内容を取得および設定
    /// </summary>
    public Dictionary<int, Explanation> ExplanationList { get { return explanationList; } set { explanationList = value; } }
    /// <summary>
    /// 回答正誤フラグ（true: 正解、false: 不正解）を取得および設定
    /// </summary>
    public bool JudgeStatus { get { return judgeStatus; } set { judgeStatus = value; } }
    /// <summary>
    /// 問題数表示メニュー用スクロールボタンのクリック回数を取得および設定
    /// </summary>
    public int QuestionMenuScrollBtnCount { get { return questionMenuScrollBtnCount; } set { questionMenuScrollBtnCount = value; } }
    /// <summary>
    /// 採点詳細画面表示フラグ（true：表示状態、false：非表示状態）を取得および設定
    /// </summary>
    public bool DisplayGradeResultScreenFlg { get { return displayGradeResultScreenFlg; } set { displayGradeResultScreenFlg = value; } }
    /// <summary>
    /// モーダルウィンドウ制御フラグ（true：モーダルウィンドウが開いている状態、false：モーダルウィンドウが閉じている状態）を取得および設定
    /// </summary>
    public bool ModalWindowFlag { get { return modalWindowFlag; } set { modalWindowFlag = value; } }
    /// <summary>
    /// 各問題ごとの自己採点情報（第１引数：問題のデータ番号, 第２引数：小問番号, 第３引数：boolのリスト[ユーザの採点, ユーザが採点操作を行ったか]）
    /// </summary>
    public Dictionary<int, Dictionary<int, List<bool>>> SelfGradeStatusEachQuestion { get { return selfGradeStatusEachQuestion; } set { selfGradeStatusEachQuestion = value; } }
    /// <summary>
    /// 自己採点ボタンの押し下げフラグを取得および設定
    /// </summary>
    public bool PushSelfGradeButtonFlag { get { return pushSelfGradeButtonFlag; } set { pushSelfGradeButtonFlag = value; } }
    /// <summary>
    /// 自己採点フラグ（フリーライン問題用）を取得および設定
    /// </summary>
    public bool FreelineSelfGradeFlag { get { return freelineSelfGradeFlag; } set { freelineSelfGradeFlag = value; } } 
    /// <summary>
    /// 自己採点未提出の問題番号リストを取得および設定
    /// </summary>
    public List<int> UnscoredProblemNumberList { get { return unscoredProblemNumberList; } set { unscoredProblemNumberList = value; } }
    /// <summary>
    /// 採点に関するステータスのフラグ（true：採点済、false：未採点）を取得および設定
    /// </summary>
    public bool SelfGradeStatusFlg { get { return selfGradeStatusFlg; } set { selfGradeStatusFlg = value; } }
    /// <summary>
    /// リソースバージョン管理で使用する画像リストを取得および設定
    /// </summary>
    public Dictionary<int, string> DefaultImageIds { get { return defaultImageIds; } set { defaultImageIds = value; } }
    /// <summary>
    /// 全画像高さリストを取得および設定
    /// </summary>
    public Dictionary<string, float> AllImageHeight { get { return allImageHeight; } set { allImageHeight = value; } }
    /// <summary>
    /// 全画像幅リストを取得および設定
    /// </summary>
    public Dictionary<string, float> AllImageWidth { get { return allImageWidth; } set { allImageWidth = value; } }

    /// <summary>
    /// Resource.Loadで読み込んだ画像数を取得および設定
    /// </summary>
    public int SumImageLoadComplete { get { return sumImageLoadComplete; } set { sumImageLoadComplete = value; } }
    /// <summary>
    /// 問題画像の総数を取得および設定
    /// </summary>
    public int SumQuestionImageCount { get { return sumQuestionImageCount; } set { sumQuestionImageCount = value; } }
    /// <summary>
    /// ドラッグ＆ドロップで扱う画像数を取得および設定
    /// </summary>
    public int SumDragImageCount { get { return sumDragImageCount; } set { sumDragImageCount = value; } }
    /// <summary>
    /// ローディングアニメーションの終了フラグ（true: 終了, false: 終了していない）を取得および設定
    /// </summary>
    public bool LoadAnimationFinishFlag { get { return loadAnimationFinishFlag; } set { loadAnimationFinishFlag = value; } }
    /// <summary>
    /// テキスト音声リクエスト開始判定フラグ（true: リクエスト可, false: リクエスト不可）を取得および設定
    /// </summary>
    public bool RequestStartFlag { get { return requestStartFlag; } set { requestStartFlag = value; } }
    /// <summary>
    /// フッターに表示する画像数を取得および設定
    /// </summary>
    public int FooterImageCount { get { return footerImageCount; } set { footerImageCount = value; } }
    /// <summary>
    /// フッターに表示させる画像のファイル名を取得および設定
    /// </summary>
    public string[] FooterImageNames { get { return footerImageNames; } set { footerImageNames = value; } }
    /// <summary>
    /// フッターに表示させる画像のIDリストを取得および設定
    /// </summary>
    public Dictionary<int, List<string>> FooterImageIds { get { return footerImageIds; } set { footerImageIds = value; } }
    /// <summary>
    /// フッターに表示させる画像のサムネイルのファイル名を取得および設定
    /// </summary>
    public string[] FooterThumbnailNames { get { return footerThumbnailNames; } set { footerThumbnailNames = value; } }
    /// <summary>
    /// フッターに表示させる画像サムネイルのURLを取得および設定
    /// </summary>
    public string[] FooterThumbnailUrls { get { return footerThumbnailUrls; } set { footerThumbnailUrls = value; } }
    /// <summary>
    /// フッターに表示させる画像キャプションを取得および設定
    /// </summary>
    public string[] FooterImageCaptions { get { return footerImageCaptions; } set { footerImageCaptions = value; } }
    /// <summary>
    /// 選択中の画像番号を取得および設定
    /// </summary>
    public int SelectedImage { get { return selectedImage; } set { selectedImage = value; } }
    /// <summary>
    /// 画像の現在のスケールレートを取得および設定
    /// </summary>
    public int ScalingRateIndex { get { return scalingRateIndex; } set { scalingRateIndex = value; } }
    /// <summary>
    /// 画像の拡大縮小率配列を取得および設定
    /// </summary>
    public float[] ScalingRate { get { return scalingRate; } set { scalingRate = value; } }

    /// <summary>
    /// ユーザの回答状況（true: 回答済、false: 未回答）を取得または設定します。
    /// </summary>
    public bool[] UserAnswerStatus { get { return userAnswerStatus; } set { userAnswerStatus = value; } }
    /// <summary>
    /// 問題ごとに小問がすべて答えあわせ済みかを判定するフラグ（true: 答え合わせ済み、false: 答え合わせ済みでない）を取得および設定
    /// </summary>
    public bool[] IsAllSmallQuestionAnswer { get { return isAllSmallQuestionAnswer; } set { isAllSmallQuestionAnswer = value; } }
    /// <summary>
    /// 表示可能な設問かの判定リスト（条件付き問題用）を取得および設定
    /// </summary>
    public List<bool> UserDisplayQuestion { get { return userDisplayQuestion; } set { userDisplayQuestion = value; } }

    /// <summary>
    /// 択一式文字列選択系問題パズル部分の答えの種類を取得および設定
    /// </summary>
    public Dictionary<int, Dictionary<int, string>> AnswerTypeList { get { return answerTypeList; } set { answerTypeList = value; } }

    /// <summary> 
    /// 解答プルダウンボタン内のテキスト数を取得および設定
    /// 解答の候補となる、プルダウンボタンの選択肢の候補のテキスト数のこと。
    /// つまり、一つの解答プルダウンで選択できる回答の候補数を管理するプロパティ
    /// </summary>
    public int SelectedLabelCount { get { return selectedLabelCount; } set { selectedLabelCount = value; } }
    /// <summary> 
    /// 解答プルダウンボタン内のテキストリストを取得および設定
    /// </summary>
    public string[] SelectedLabels { get { return selectedLabels; } set { selectedLabels = value; } }
    /// <summary> 
    /// 各パターンごとの模範解答リストを取得および設定。
    /// 最大8つあるので、リスト[8][n個のリスト] 
    /// </summary>
    public Dictionary<int, string[]> SelectedModelAnswers { get { return selectedModelAnswers; } set { selectedModelAnswers = value; } }
    /// <summary> 
    /// 表示する回答プルダウンボタンの制限リストを取得および設定
    /// </summary>
    public Dictionary<int, int> SelectedLimit { get { return selectedLimit; } set { selectedLimit = value; } }
    /// <summary> 
    /// 回答プルダウンの個数を取得および設定
    /// </summary>
    public Dictionary<int, int> SelectedAnswerLength { get { return selectedAnswerLength; } set { selectedAnswerLength = value; } }
    /// <summary> 
    /// ユーザの解答テキスト一覧（第1引数：問題ID、第2引数：小問ID、第3引数：回答テキストリスト）を取得および設定
    /// </summary>
    public Dictionary<int, List<List<string>>> EachUserSelectedAnswers { get { return eachUserSelectedAnswers; } set { eachUserSelectedAnswers = value; } }
    /// <summary> 
    /// 各問題ごとのラベルテキスト配列リスト（第1引数：問題ID、第2引数：小問ID、第3引数：回答テキストリスト）を取得および設定
    /// </summary>
    public Dictionary<int, List<string[]>> EachSelectedLabels { get { return eachSelectedLabels; } set { eachSelectedLabels = value; } }
    /// <summary>
    /// 各問題ごとのパターン数を取得および設定
    /// </summary>
    public Dictionary<int, List<int>> PatternLength { get { return patternLength; } set { patternLength = value; } }
    /// <summary> 
    /// 各パターンごとの模範解答配列を取得および設定
    /// </summary>
    public Dictionary<int, List<List<List<string>>>> EachSelectedModelAnswers { get { return eachSelectedModelAnswers; } set { eachSelectedModelAnswers = value; } }
    /// <summary> 
    /// 各問題ごとのパターンごとの回答部分の計算用を取得および設定
    /// </summary>
    public Dictionary<int, int[]> EachSelectedLimit { get { return eachSelectedLimit; } set { eachSelectedLimit = value; } }
    /// <summary>
    /// 条件付き問題の言語、算数の切り替え設定を取得および設定
    /// </summary>
    public List<string> BranchQuestionName { get { return branchQuestionName; } set { branchQuestionName = value; } }
    /// <summary>
    /// 各問題ごとのパターンごとの回答部分の個数を取得および設定
    /// </summary>
    public Dictionary<int, int[]> EachSelectedLabelCount { get { return eachSelectedLabelCount; } set { eachSelectedLabelCount = value; } }
    /// <summary> 
    /// 各問題ごとのパズル式選択式問題の片方に誤りがあることを考慮したリスト（第1引数：問題のID、第2引数：小問番号、[0]パターンごとの左解答、[1]パターンごとの右解答、[2]パターンごとの左表記フラグ、[3]パターンごとの右表記フラグ）を取得および設定
    /// </summary>
    public Dictionary<int, List<List<string[]>>> EachAnswerSpellingInconcistencies { get { return eachAnswerSpellingInconcistencies; } set { eachAnswerSpellingInconcistencies = value; } }
    /// <summary>
    /// 各問題ごとの単語表示用リストを取得および設定
    /// </summary>
    public Dictionary<int, List<string>> WordModelAnswerDisplayText { get { return wordModelAnswerDisplayText; } set { wordModelAnswerDisplayText = value; } }
    /// <summary>
    /// 各問題ごとの単語入力フィールドの文字数指定リストを取得および設定
    /// </summary>
    public Dictionary<int, int> WordInputFieldLength { get { return wordInputFieldLength; } set { wordInputFieldLength = value; } }
    /// <summary>
    /// 現在、選択している単語フィールドの番号を取得および設定
    /// </summary>
    public int CurrentSelectWordInputField { get { return currentSelectWordInputField; } set { currentSelectWordInputField = value; } }
    /// <summary>
    /// 単語入力フィールドに入力できる最大文字数を取得および設定
    /// </summary>
    public int WordMaxCharacter { get { return wordMaxCharacter; } set { wordMaxCharacter = value; } }
    /// <summary> 
    /// ユーザの単語入力フィールド内の文字列リストを取得および設定
    /// </summary>
    public Dictionary<int, string[]> WordUserAnswers { get { return wordUserAnswers; } set { wordUserAnswers = value; } }
    /// <summary>
    /// 各単語問題ごとの説明文表示用キャプションリストを取得および設定
    /// </summary>
    public Dictionary<int, List<string>> WordAnswerCaptions { get { return wordAnswerCaptions; } set { wordAnswerCaptions = value; } }
    /// <summary>
    /// 各単語問題ごとの中身タブの説明文を取得および設定
    /// </summary>
    public Dictionary<int, string[]> WordAnswerInside { get { return wordAnswerInside; } set { wordAnswerInside = value; } }
    /// <summary>
    /// 各単語問題ごとの外見タブの説明文を取得および設定
    /// </summary>
    public Dictionary<int, List<string>> WordAnswerOutside { get { return wordAnswerOutside; } set { wordAnswerOutside = value; } }
    /// <summary>
    /// 各問題ごとの単語遊びのお題リスト（なお、外側の添え字は各問題ごとに0からスタートするように格納されている問題番号である。必ず０から格納されていることに注意してアクセスすること。）を取得および設定
    /// </summary>
    public Dictionary<int, List<WordTexts[]>> WordModelAnswers { get { return wordModelAnswers; } set { wordModelAnswers = value; } }
    /// <summary>
    /// 中身タブで表示させる説明文を取得および設定
    /// </summary>
    public Dictionary<int, List<string>> WordInsideAnswerDescription { get { return wordInsideAnswerDescription; } set { wordInsideAnswerDescription = value; } }
    /// <summary>
    /// 問わない文字列のリストを取得および設定
    /// </summary>
    public Dictionary<int, bool[]> NoPerticularFlag { get { return noPerticularFlag; } set { noPerticularFlag = value; } }
    /// <summary>
    /// 問わない文字列のグループ番号リストを取得および設定
    /// </summary>
    public Dictionary<int, List<int[]>> NoPerticularGroup { get { return noPerticularGroup; } set { noPerticularGroup = value; } }
    /// <summary>
    /// 文字数が違った場合の正解部分を示したリストを取得および設定
    /// </summary>
    public Dictionary<int, List<int>> WordCorrectGroupIndex { get { return wordCorrectGroupIndex; } set { wordCorrectGroupIndex = value; } }
    /// <summary>
    /// いずれの文字列でも正解のフラグを取得および設定
    /// </summary>
    public Dictionary<int, bool> AnotherAnswerFlag { get { return anotherAnswerFlag; } set { anotherAnswerFlag = value; } }
    /// <summary>
    /// 各記述式問題ごとの解答欄の文字数指定リストを取得および設定
    /// </summary>
    public Dictionary<int, List<int>> EachEssayMaxCharacter { get { return eachEssayMaxCharacter; } set { eachEssayMaxCharacter = value; } }
    /// <summary>
    /// 現在記述解答欄が選択状態かのフラグを取得および設定
    /// </summary>
    public int CurrentSelectEssayInputField { get { return currentSelectEssayInputField; } set { currentSelectEssayInputField = value; } }
    /// <summary>
    /// 記述解答欄の列数指定（添え字: 問題のID, 値: 記述解答欄の列数）を取得および設定
    /// </summary>
    public int AnswerColumnCount { get { return answerColumnCount; } set { answerColumnCount = value; } }
    /// <summary>
    /// 記述解答欄の解答数指定（添え字: 問題のID, 値: 記述解答欄の解答数）を取得および設定
    /// </summary>
    public Dictionary<int, int> EssayAnswerLength { get { return essayAnswerLength; } set { essayAnswerLength = value; } }
    /// <summary> 
    /// ユーザの記述解答欄の入力した解答テキスト一覧（第1引数：問題ID、第3引数：回答テキストリスト）を取得および設定
    /// </summary>
    public Dictionary<int, string[]> EssayUserAnswers { get { return essayUserAnswers; } set { essayUserAnswers = value; } }
    /// <summary>
    /// 各記述解答欄の解答アリスト（第1引数：問題のID）を取得および設定
    /// </summary>
    public Dictionary<int, List<string>> EssayModelAnswers { get { return essayModelAnswers; } set { essayModelAnswers = value; } }
    /// <summary>
    /// 記述問題で文字数超過時の通知メッセージを設定したリストを取得および設定
    /// </summary>
    public List<int> EssayCharacterLimitOverNumberList { get { return essayCharacterLimitOverNumberList; } set { essayCharacterLimitOverNumberList = value; } }
    /// <summary>
    /// 解答入力方法の判定を取得および設定
    /// </summary>
    public string AnswerInputMethod { get { return answerInputMethod; } set { answerInputMethod = value; } }
    /// <summary>
    /// 解答入力方法（キーボード・描く）の設定（true: 文字認識操作を行わない、false: 文字認識操作を行う）を取得および設定
    /// </summary>
    public Dictionary<int, string> CharacterRecognitionType { get { return characterRecognitionType; } set { characterRecognitionType = value; } }
    /// <summary>
    /// 各問題の草稿欄の有無を設定を取得および設定
    /// </summary>
    public bool HasMemo { get { return hasMemo; } set { hasMemo = value; } }
    /// <summary>
    /// 設問の予備スペースをユーザが描いた点を保存を取得および設定
    /// </summary>
    public Dictionary<int, Dictionary<int, List<Vector2>>> MemoUserPoints { get { return memoUserPoints; } set { memoUserPoints = value; } }
    /// <summary>
    /// 設問欄の各部位の表示設定を取得および設定
    /// </summary>
    public QuestionWritingField QuestionWritingTitleAndText { get { return questionWritingTitleAndText; } set { questionWritingTitleAndText = value; } }
    /// <summary>
    /// 設問欄の書式枠の有無を設定を取得および設定
    /// </summary>
    public bool HasQuestionWritingField { get { return hasQuestionWritingField; } set { hasQuestionWritingField = value; } }
    /// <summary>
    /// 設問の書式枠をユーザが描いた点を保存を取得および設定
    /// </summary>
    public Dictionary<int, Dictionary<int, List<Vector2>>> QuestionWritingUserPoints { get { return questionWritingUserPoints; } set { questionWritingUserPoints = value; } }
    /// <summary>
    /// 設問の書式枠をユーザが描いた画像を保存を取得および設定
    /// </summary>
    public Dictionary<int, WritingImage> QuestionWritingUserImages { get { return questionWritingUserImages; } set { questionWritingUserImages = value; } }
    /// <summary>
    /// 各ペンごとの描く量を取得および設定
    /// </summary>
    public int PenCount { get { return penCount; } set { penCount = value; } }
    /// <summary>
    /// 描く色の設定を取得および設定
    /// </summary>
    public int CurrentLineColor { get { return currentLineColor; } set { currentLineColor = value; } }

    /// <summary>
    /// 現在ドラッグ中かのフラグを取得および設定
    /// </summary>
    public bool DragPanelFlag { get { return dragPanelFlag; } set { dragPanelFlag = value; } }
    /// <summary>
    /// 問題で使用する画像の総数を取得および設定
    /// </summary>
    public int DragDropAnswerCount { get { return dragDropAnswerCount; } set { dragDropAnswerCount = value; } }
    /// <summary>
    /// 各問題数ごとの画像の数を取得および設定
    /// </summary>
    public int DragImageCount { get { return dragImageCount; } set { dragImageCount = value; } }
    /// <summary>
    /// 各問題ごとの画像IDを格納しておく変数を取得および設定
    /// </summary>
    public Dictionary<int, List<string>> DragImageIds { get { return dragImageIds; } set { dragImageIds = value; } }
    /// <summary>
    /// オブジェクトのキャプションを格納するリストを取得および設定
    /// </summary>
    public string[] DragObjCaption { get { return dragObjCaption; } set { dragObjCaption = value; } }
    /// <summary>
    /// 各設問番号ごとの正解とユーザ解答のリストを管理を取得および設定
    /// </summary>
    public List<List<int>> EachDropPanelIndexesList { get { return eachDropPanelIndexesList; } set { eachDropPanelIndexesList = value; } }
    /// <summary>
    /// 各問題ごとのドラッグ＆ドロップで動かした履歴テキストリストを取得および設定
    /// </summary>
    public Dictionary<int, List<List<List<int>>>> EachDragDropUserAnswerHistories { get { return eachDragDropUserAnswerHistories; } set { eachDragDropUserAnswerHistories = value; } }
    /// <summary>
    /// ドラッグ＆ドロップのダミーの位置が正解かどうか(もしダミー要素が正解になっていたらフラグをtrueにして保持)を取得および設定
    /// </summary>
    public List<List<bool>> EachDragDropDummyFlagList { get { return eachDragDropDummyFlagList; } set { eachDragDropDummyFlagList = value; } }
    /// <summary>
    /// ドラッグ＆ドロップのサイズ指定リスト（正解と不正解両方に適用するので配列１つだけ）を取得および設定
    /// </summary>
    public float[] DropPanelWidth { get { return dropPanelWidth; } set { dropPanelWidth = value; } }
    /// <summary>
    /// ドラッグ＆ドロップのサイズ指定リスト（正解と不正解両方に適用するので配列１つだけ）を取得および設定
    /// </summary>
    public float[] DropPanelHeight { get { return dropPanelHeight; } set { dropPanelHeight = value; } }
    /// <summary>
    /// ドラッグ＆ドロップのパネル生成指定リストを取得および設定
    /// </summary>
    public float[] DropPanelTransformX { get { return dropPanelTransformX; } set { dropPanelTransformX = value; } }
    /// <summary>
    /// ドラッグ＆ドロップのパネル生成指定リストを取得および設定
    /// </summary>
    public float[] DropPanelTransformY { get { return dropPanelTransformY; } set { dropPanelTransformY = value; } }
    /// <summary>
    /// 問題で使用する画像の総数（ダミー）を取得および設定
    /// </summary>
    public int DummyDragDropAnswerCount { get { return dummyDragDropAnswerCount; } set { dummyDragDropAnswerCount = value; } }
    /// <summary>
    /// 問題で使用する画像の総数（ダミー）を取得および設定
    /// </summary>
    public float[] DummyDropPanelWidth { get { return dummyDropPanelWidth; } set { dummyDropPanelWidth = value; } }
    /// <summary>
    /// 問題で使用する画像の総数（ダミー）を取得および設定
    /// </summary>
    public float[] DummyDropPanelHeight { get { return dummyDropPanelHeight; } set { dummyDropPanelHeight = value; } }
    /// <summary>
    /// ドラッグ＆ドロップのパネル生成指定リスト（ダミー）を取得および設定
    /// </summary>
    public float[] DummyDropPanelTransformX { get { return dummyDropPanelTransformX; } set { dummyDropPanelTransformX = value; } }
    /// <summary>
    /// ドラッグ＆ドロップのパネル生成指定リスト（ダミー）を取得および設定
    /// </summary>
    public float[] DummyDropPanelTransformY { get { return dummyDropPanelTransformY; } set { dummyDropPanelTransformY = value; } }
    /// <summary>
    /// 現在DragElements.csないで参照されているインデックス番号を取得および設定
    /// </summary>
    public int CurrentDragPanelIndex { get { return currentDragPanelIndex; } set { currentDragPanelIndex = value; } }
    /// <summary>
    /// 一度ドロップ要素を移動させればtrueを取得および設定
    /// </summary>
    public bool IsDraggedMultipleTimes { get { return isDraggedMultipleTimes; } set { isDraggedMultipleTimes = value; } }
    /// <summary>
    /// 回答判定に使用するリストを取得および設定
    /// </summary>
    public List<List<int>> AnswerDropPanelIndexList { get { return answerDropPanelIndexList; } set { answerDropPanelIndexList = value; } }
    /// <summary>
    /// 回答判定に使用するリスト（ダミー）を取得および設定
    /// </summary>
    public List<List<int>> AnswerDummyDropPanelIndexList { get { return answerDummyDropPanelIndexList; } set { answerDummyDropPanelIndexList = value; } }
    /// <summary>
    /// 現在参照されているドロップ要素にドラッグ要素が格納されているかのフラグ（true（格納されている）、false（格納されていない））を取得および設定
    /// </summary>
    public int CurrentDropAnswerPanelIndex { get { return currentDropAnswerPanelIndex; } set { currentDropAnswerPanelIndex = value; } }

    /// <summary>
    /// マーカー問題のテキストを取得および設定
    /// </summary>
    public string MarkerText { get { return markerText; } set { markerText = value; } }
    /// <summary>
    /// ユーザがマーカーを引いたテキストを取得および設定
    /// </summary>
    public string UserMarkerText { get { return userMarkerText; } set { userMarkerText = value; } }
    /// <summary>
    /// マーカー引く系問題
    /// </summary>
    public List<QuestionMarkerModelAnswerText> MarkerModelAnswerTexts { get { return markerModelAnswerTexts; } set { markerModelAnswerTexts = value; } }
    /// <summary>
    /// 他の解答テキストを取得および設定
    /// </summary>
    public List<QuestionMarkerOtherAnswerText> MarkerOtherAnswerTexts { get { return markerOtherAnswerTexts; } set { markerOtherAnswerTexts = value; } }
    /// <summary>
    /// マーカーを引いた範囲の保持を取得および設定
    /// </summary>
    public List<MarkerUserInput> MarkerUserInputs { get { return markerUserInputs; } set { markerUserInputs = value; } }
    /// <summary>
    /// 改行タグ挿入位置を取得および設定
    /// </summary>
    public List<int> NewLineTagPos { get { return newLineTagPos; } set { newLineTagPos = value; } }
    /// <summary>
    /// 各問題ごとのマーカー問題で置いたマーカーを格納するリストを取得および設定
    /// </summary>
    public Dictionary<int, List<string>> EachMarkerUserAnswerHistories { get { return eachMarkerUserAnswerHistories; } set { eachMarkerUserAnswerHistories = value; } }
    /// <summary>
    /// 模範解答テキストから読み取ったタグ数を取得および設定
    /// </summary>
    public int MarkerModelTagCount { get { return markerModelTagCount; } set { markerModelTagCount = value; } }
    /// <summary>
    /// フリーライン問題のペンの色一覧を取得および設定
    /// </summary>
    public List<string> PenColor { get { return penColor; } set { penColor = value; } }

    /// <summary>
    ///  フリーライン問題の答え記入解答欄の個数を取得および設定
    /// </summary>
    public int FreelineAnswerFieldCount { get { return freelineAnswerFieldCount; } set { freelineAnswerFieldCount = value; } }
    /// <summary>
    ///  フリーライン問題の正解のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：１個のフリーライン解答欄の線を構成する辞書型で保持している座標リスト数）を取得および設定
    /// </summary>
    public List<List<Vector2>> FreelineModelAnswersPoints { get { return freelineModelAnswersPoints; } set { freelineModelAnswersPoints = value; } }
    /// <summary>
    /// フリーライン問題でユーザが各辞書型で保持している座標リスト数リスト（一時保存を行った際にポイント座標情報から問題の解答を復元するために、最新の解答の状態を保持する。）を取得および設定
    /// </summary>
    public Dictionary<int, List<Vector2>> FreelineUserAnswerPoints { get { return freelineUserAnswerPoints; } set { freelineUserAnswerPoints = value; } }
    /// <summary>
    /// 設問で使用している線の見本と解答欄の指定（add,remove,none（そのまま））を取得および設定
    /// </summary>
    public Dictionary<int, string> LineType { get { return lineType; } set { lineType = value; } }
    /// <summary>
    /// 各問題ごとのユーザがフリーライン問題を操作した履歴リストを取得および設定
    /// </summary>
    public Dictionary<int, List<List<List<Vector2>>>> EachFreelineUserAnswerHistories { get { return eachFreelineUserAnswerHistories; } set { eachFreelineUserAnswerHistories = value; } }
    /// <summary>
    /// 通過点の正誤判定の履歴を記録を取得および設定
    /// </summary>
    public List<List<Vector2>> EachPassingPoints { get { return eachPassingPoints; } set { eachPassingPoints = value; } }
    /// <summary>
    /// 通過点の正誤判定結果を取得および設定
    /// </summary>
    public List<bool> IsPassingPointJudge { get { return isPassingPointJudge; } set { isPassingPointJudge = value; } }
    /// <summary>
    /// 線の方向フラグを取得および設定
    /// </summary>
    public bool[] IgnoreLineDirectionFlag { get { return ignoreLineDirectionFlag; } set { ignoreLineDirectionFlag = value; } }
    /// <summary>
    /// 模範解答フリーライン１本ごとの髪の毛数（作成画面・問題画面双方で使用するため配列に格納）を取得および設定
    /// </summary>
    public int[] FreelineModelLinesWeight { get { return freelineModelLinesWeight; } set { freelineModelLinesWeight = value; } }
    /// <summary>
    /// 通過点の当たり判定の大きさを取得および設定
    /// </summary>
    public int[] PassingPointShapeSizes { get { return passingPointShapeSizes; } set { passingPointShapeSizes = value; } }
    /// <summary>
    /// フリーライン問題の正解のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：通過点の１個のフリーライン解答欄の中央座標）を取得および設定
    /// </summary>
    public List<List<Vector2>> CorrectShapeCenterPoints { get { return correctShapeCenterPoints; } set { correctShapeCenterPoints = value; } }
    /// <summary>
    /// フリーライン問題の正解のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：通過点の１個のフリーライン解答欄の当たり判定の大きさ）を取得および設定
    /// </summary>
    public List<List<Vector2>> CorrectShapeSizes { get { return correctShapeSizes; } set { correctShapeSizes = value; } }
    /// <summary>
    /// フリーライン問題の正解のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：１個のフリーライン解答欄の線を構成する辞書型で保持している座標リスト数）を取得および設定
    /// </summary>
    public List<List<List<Vector2>>> CorrectShapePoints { get { return correctShapePoints; } set { correctShapePoints = value; } }
    /// <summary>
    /// フリーライン問題の誤答のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：通過点の１個のフリーライン解答欄の中央座標）を取得および設定
    /// </summary>
    public List<List<Vector2>> IncorrectShapeCenterPoints { get { return incorrectShapeCenterPoints; } set { incorrectShapeCenterPoints = value; } }
    /// <summary>
    /// フリーライン問題の正解のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：通過点の１個のフリーライン解答欄の当たり判定の大きさ）を取得および設定
    /// </summary>
    public List<List<Vector2>> IncorrectShapeSizes { get { return incorrectShapeSizes; } set { incorrectShapeSizes = value; } }
    /// <summary>
    /// フリーライン問題の誤答のポイント座標リスト（第1引数：１設問中のフリーライン解答欄のタグの個数、第2引数：１個のフリーライン解答欄の線を構成する辞書型で保持して
    /// いる座標リスト数）を取得および設定
    /// </summary>
    public List<List<List<Vector2>>> IncorrectShapePoints { get { return incorrectShapePoints; } set { incorrectShapePoints = value; } }
    /// <summary>
    /// フリーライン問題の通過点となる形の種類を取得および設定
    /// </summary>
    public List<List<int>> ShapeTypesList { get { return shapeTypesList; } set { shapeTypesList = value; } }

    /// <summary>
    /// タップ解答欄数を取得および設定
    /// </summary>
    public int TapAnswerFieldCount { get { return tapAnswerFieldCount; } set { tapAnswerFieldCount = value; } }
    /// <summary>
    /// 丸の数（正解）を取得および設定
    /// </summary>
    public int[] TapModelAnswerCount { get { return tapModelAnswerCount; } set { tapModelAnswerCount = value; } }
    /// <summary>
    /// 丸の数（最大）を取得および設定
    /// </summary>
    public int[] TapMaxLimit { get { return tapMaxLimit; } set { tapMaxLimit = value; } }
    /// <summary>
    /// タップ解答欄数を取得および設定
    /// </summary>
    public List<List<Vector2>> TapUserAnswers { get { return tapUserAnswers; } set { tapUserAnswers = value; } }
    /// <summary>
    /// タップ解答欄数を取得および設定
    /// </summary>
    public Dictionary<int, List<List<Vector2>>> TapUserAnswerEachQuestion { get { return tapUserAnswerEachQuestion; } set { tapUserAnswerEachQuestion = value; } }
    /// <summary>
    /// タップ解答欄数を取得および設定
    /// </summary>
    public Dictionary<int, List<List<List<Vector2>>>> EachTapUserAnswerHistories { get { return eachTapUserAnswerHistories; } set { eachTapUserAnswerHistories = value; } }
    /// <summary>
    /// 丸の数（表示）を取得および設定
    /// </summary>
    public int[] TapCircleCount { get { return tapCircleCount; } set { tapCircleCount = value; } }
    /// <summary>
    /// タップ解答欄数を取得および設定
    /// </summary>
    public float[] TapUserAnswerRadius { get { return tapUserAnswerRadius; } set { tapUserAnswerRadius = value; } }
    /// <summary>
    /// 丸の正解数を取得および設定
    /// </summary>
    public int[] TapCorrectCount { get { return tapCorrectCount; } set { tapCorrectCount = value; } }
    /// <summary>
    /// 丸の正解判定を取得および設定
    /// </summary>
    public List<List<List<bool>>> TapAnswerResult { get { return tapAnswerResult; } set { tapAnswerResult = value; } }

    // つなげ線問題（択一式）
    /// <summary>
    /// つなげ線問題（択一式）
    /// つなげ線選択元テキストを取得および設定
    /// </summary>
    public Dictionary<int, string> ConnectLineUpperTexts { get { return connectLineUpperTexts; } set { connectLineUpperTexts = value; } }
    /// <summary>
    /// つなげ線選択先テキストを取得および設定
    /// </summary>
    public Dictionary<int, string> ConnectLineLowerTexts { get { return connectLineLowerTexts; } set { connectLineLowerTexts = value; } }

    /// <summary>
    /// つなげ線判別パネル数を取得および設定
    /// </summary>
    public int ConnectLineAnswerFieldCount { get { return connectLineAnswerFieldCount; } set { connectLineAnswerFieldCount = value; } }
    /// <summary>
    /// つなげ線判別パネル総数（判別パネル数×２倍）を取得および設定
    /// </summary>
    public int ConnectLinePanelCount { get { return connectLinePanelCount; } set { connectLinePanelCount = value; } }
    /// <summary>
    /// つなげ線組み合わせ数を取得および設定
    /// </summary>
    public int ConnectLineCombinationNum { get { return connectLineCombinationNum; } set { connectLineCombinationNum = value; } }
    /// <summary>
    /// つなげ線判別パネルの形を取得および設定
    /// </summary>
    public int[] ConnectLineRowType { get { return connectLineRowType; } set { connectLineRowType = value; } }
    /// <summary>
    /// ドラッグ＆ドロップの関連付けを行うID設定を取得および設定
    /// </summary>
    public string[] ConnectLineRelationId { get { return connectLineRelationId; } set { connectLineRelationId = value; } }
    /// <summary>
    /// つなげ線選択元画像を取得および設定
    /// </summary>
    public Dictionary<int, Dictionary<int, string>> ConnectLineUpperImageIds { get { return connectLineUpperImageIds; } set { connectLineUpperImageIds = value; } }
    /// <summary>
    /// つなげ線選択先画像を取得および設定
    /// </summary>
    public Dictionary<int, Dictionary<int, string>> ConnectLineLowerImageIds { get { return connectLineLowerImageIds; } set { connectLineLowerImageIds = value; } }
    /// <summary>
    /// つなげ線ユーザ回答（上段）を取得および設定
    /// </summary>
    public List<int> ConnectLineUserAnswersTopRow { get { return connectLineUserAnswersTopRow; } set { connectLineUserAnswersTopRow = value; } }
    /// <summary>
    /// つなげ線回答（下段）を取得および設定
    /// </summary>
    public List<int> ConnectLineUserAnswersBottomRow { get { return connectLineUserAnswersBottomRow; } set { connectLineUserAnswersBottomRow = value; } }

    /// <summary>
    /// 各問題ごとのつなげ線（上段行）履歴テキストリストを取得および設定
    /// </summary>
    public Dictionary<int, List<List<int>>> EachConnectTopUserAnswerHistories { get { return eachConnectTopUserAnswerHistories; } set { eachConnectTopUserAnswerHistories = value; } }
    /// <summary>
    /// 各問題ごとのドラッグ＆ドロップで動かした履歴テキストリストを取得および設定
    /// </summary>
    public Dictionary<int, List<List<int>>> EachConnectBottomUserAnswerHistories { get { return eachConnectBottomUserAnswerHistories; } set { eachConnectBottomUserAnswerHistories = value; } }
    /// <summary>
    /// 現在表示している問題のつなげ線（上段行）履歴テキストリストを取得および設定
    /// </summary>
    public Dictionary<int, List<int>> ConnectLineUserAnswerTopEachQuestion { get { return connectLineUserAnswerTopEachQuestion; } set { connectLineUserAnswerTopEachQuestion = value; } }
    /// <summary>
    /// 現在表示している問題のつなげ線（下段行）履歴テキストリストを取得および設定
    /// </summary>
    public Dictionary<int, List<int>> ConnectLineUserAnswerBottomEachQuestion { get { return connectLineUserAnswerBottomEachQuestion; } set { connectLineUserAnswerBottomEachQuestion = value; } }
    /// <summary>
    /// 上段部分に配置されているボタンを参照するためのゲームオブジェクトを取得および設定
    /// </summary>
    public Dictionary<int, GameObject> TopRowButtons { get { return topRowButtons; } set { topRowButtons = value; } }
    /// <summary>
    /// 下段部分に配置されているボタンを参照するためのゲームオブジェクトを取得および設定
    /// </summary>
    public Dictionary<int, GameObject> BottomRowButtons { get { return bottomRowButtons; } set { bottomRowButtons = value; } }
    /// <summary>
    /// 最後にタップした、つなげ線回答欄上段のリファレンス番号を取得および設定
    /// </summary>
    public int SelectedTopRowValue { get { return selectedTopRowValue; } set { selectedTopRowValue = value; } }
    /// <summary>
    /// 最後にタップした、つなげ線回答欄下段のリファレンス番号を取得および設定
    /// </summary>
    public int SelectedBottomRowValue { get { return selectedBottomRowValue; } set { selectedBottomRowValue = value; } }

    /// <summary>
    /// 各問題の小問ごとのプレイヤー解答情報（なお、第１引数：数小問で小問を構成する場合は0固定、第２引数：プレイヤー解答情報）
    /// </summary>
    public Dictionary<int, Dictionary<int, List<bool>>> JudgementResultList { get { return judgementResultList; } set { judgementResultList = value; } }
    /// <summary>
    /// 各問題の小問ごとのプレイヤー解答情報（ドラッグ＆ドロップ汎用）（なお、第１引数：数小問で小問を構成する場合は0固定、第２引数：プレイヤー解答情報）
    /// </summary>
    public Dictionary<int, Dictionary<int, List<bool>>> DummyDropAnswerResultList { get { return dummyDropAnswerResultList; } set { dummyDropAnswerResultList = value; } }

    /// <summary>
    /// 設問欄の本文に対するモーダルウィンドウ判定フラグ（true: モーダルウィンドウが開いている、false: モーダルウィンドウが閉じている）を取得および設定
    /// </summary>
    public bool QuestionTextModalFlag { get { return questionTextModalFlag; } set { questionTextModalFlag = value; } }
    /// <summary>
    /// 答えあわせに関するフラグを取得および設定
    /// </summary>
    public bool[] JudgeTypes { get { return judgeTypes; } set { judgeTypes = value; } }
    /// <summary>
    /// 答えあわせ不要の判定フラグを取得および設定
    /// </summary>
    public bool NoJudgeFlag { get { return noJudgeFlag; } set { noJudgeFlag = value; } }
    /// <summary>
    /// 答えあわせ不要の判定フラグリストを取得および設定
    /// </summary>
    public bool[] NoJudgeFlags { get { return noJudgeFlags; } set { noJudgeFlags = value; } }
    /// <summary>
    /// 解答入力フィールドの選択状態を示すフラグを取得および設定
    /// </summary>
    public bool InputFieldSelectFlag { get { return inputFieldSelectFlag; } set { inputFieldSelectFlag = value; } }
    /// <summary>
    /// 保存ボタンを押す回数を決める配列を取得および設定
    /// </summary>
    public int[] MessageSendCount { get { return messageSendCount; } set { messageSendCount = value; } }

    /// <summary>
    /// 各飛び級配点設定軸数を配列で管理を取得および設定
    /// </summary>
    public List<int[]> EvaluationAxes { get { return evaluationAxes; } set { evaluationAxes = value; } }
    /// <summary>
    /// 関連ページのリンク先の個数を取得および設定
    /// </summary>
    public int LinksCount { get { return linksCount; } set { linksCount = value; } }
    /// <summary>
    /// 関連ページのURLを取得および設定
    /// </summary>
    public string[] Links { get { return links; } set { links = value; } }
    /// <summary>
    /// 関連ページのタイトルを取得および設定
    /// </summary>
    public string[] LinkTitles { get { return linkTitles; } set { linkTitles = value; } }
    /// <summary>
    /// 各問題ごとの音声ファイルIDを格納するリストを取得および設定
    /// </summary>
    public Dictionary<int, string> AudioIds { get { return audioIds; } set { audioIds = value; } }
    /// <summary>
    /// 各問題ごとの解説画像IDを格納するリストを取得および設定
    /// </summary>
    public Dictionary<int, string> ExplanationImageIds { get { return explanationImageIds; } set { explanationImageIds = value; } }
    /// <summary>
    /// 設問のグループ化に使用するリストを取得および設定
    /// </summary>
    public List<List<int>> QuestionGroup { get { return questionGroup; } set { questionGroup = value; } }
    /// <summary>
    /// 全ての画像ファイルのファイル名と置き場所を保持を取得および設定
    /// </summary>
    public Dictionary<string, string> AllImageUrls { get { return allImageUrls; } set { this.allImageUrls = value; } }
    /// <summary>
    /// 全ての音声ファイルのファイル名と置き場所を保持を取得および設定
    /// </summary>
    public Dictionary<string, string> AllAudioUrls { get { return allAudioUrls; } set { this.allAudioUrls = value; } }

    /// <summary>
    /// ドリルプラネットのブロックごとのリンクを取得および設定
    /// </summary>
    public string[] DrillPlanetLinks { get { return drillPlanetlinks; } set { drillPlanetlinks = value; } }

    /// <summary>
    /// オブジェクト終了時に実行（メモリリーク対策）
    /// </summary>
    private void OnDestroy()
    {
        // Unity calls this private method by name when the component or its GameObject is
        // destroyed. Each assignment goes through a property setter that only writes its backing
        // field, and no setter reads another field, so the order of these lines has no effect.
        // Dropping the references lets the strings and collections be reclaimed once no other
        // object holds them.
        WorkBookId = null;
        // The hierarchy IDs are plain strings cleared one at a time; nothing here combines or
        // compares them, so each line stands on its own.
        BlockId = null;
        // Unity does not fix the order in which OnDestroy runs across different objects. Another
        // component that reads these IDs during its own teardown may therefore run after this
        // method and receive null instead of an ID.
        ChapterId = null;
        SectionId = null;
        // TermId is cleared like the other IDs; its title pair, TermTitle, is handled a few lines
        // below through its own field.
        TermId = null;
        // Titles are set to null, not to an empty string. Any code that still reads them after
        // this point must test for null, because calling a string method such as Length on the
        // result throws NullReferenceException.
        WorkbookTitle = null;
        BlockTitle = null;
        ChapterTitle = null;
        SectionTitle = null;
        TermTitle = null;
        // The answer-preview file name and its JSON text are released together. They are
        // independent fields, so clearing one never clears the other without its own line.
        AnswerDataFileName = null;
        // The answer JSON text can be as long as the loaded file. Nulling the only reference held
        // here lets the garbage collector reclaim it, provided no other object kept the string.
        AnswerDataJson = null;
        // The save-state string bound for the activity log is dropped as well. Nothing in this
        // method sends it first, so any sending has to happen before destruction.
        SendSaveData = null;
        // The getter returns this very List<int>, not a copy. A caller that stored the list
        // earlier still holds it after this line; only the component's own reference goes away,
        // and the items in the list are untouched.
        SaveIndexes = null;
        // This string holds the JSON of every question joined together, so its size grows with the
        // question count; releasing it frees that text once nothing else refers to it.
        QuestionJsonStr = null;
        QuestionBundleId = null;
        // Only the array reference is dropped; the ints inside are not zeroed, which matters only
        // to code that kept the same array from the getter.
        CurrentHistoryIndex = null;
        // QuestionType is a single string while QuestionTypes holds one entry per question for
        // multi-form sets; both are cleared because either may be in use.
        QuestionType = null;
        QuestionTypes = null;
        // The sort-order string is reset to null, not to one of its documented values, so a later
        // read sees neither value.
        QuestionSortOrder = null;
        // The popup title list and the PopupMessage list are released together, so neither stays
        // reachable from this component after the other is gone.
        ContactColumnPopupTitle = null;
        ContactColumnPopupMessage = null;
        QuestionTitle = null;
        // QuestionText has type Description and is assigned null, which compiles only because
        // Description is a reference type. The object is not disposed here, only unreferenced.
        QuestionText = null;
        // FlagValues, ReviewFlagValues, UnChangedreviewFlags and ReactionNumbers are per-question
        // arrays released here. QuestionCount and CurrentQuestionIndex, being ints, keep their
        // last values, so a count can outlive the arrays it described.
        FlagValues = null;
        ReviewFlagValues = null;
        // Each property has its own backing field. Nulling ReviewFlagValues above therefore leaves
        // this reference in place until this line runs, even if both properties were once assigned
        // the same array instance.
        UnChangedreviewFlags = null;
        // Reaction counts are ints inside an array, so they vanish with the array; the plain int
        // fields elsewhere in the class are not reset this way.
        ReactionNumbers = null;
        // The Dictionary<int, Explanation> is dropped as a whole rather than emptied with Clear.
        // An Explanation object that some other component still references remains usable.
        ExplanationList = null;
        // Three levels deep: a question key, a sub-question key, then a two-element bool list. For
        // example, [3][1] = [true, false] records a user grade of true and that no grading action
        // was taken. Nulling the outer dictionary releases every inner dictionary and list, as
        // long as nothing else holds them.
        SelfGradeStatusEachQuestion = null;
        // The list of unsubmitted self-grade numbers goes with the grading data.
        // SelfGradeStatusFlg and PushSelfGradeButtonFlag are bools and stay as they were.
        UnscoredProblemNumberList = null;
        // Image IDs keyed by int are released. SumImageLoadComplete and SumQuestionImageCount are
        // ints not touched here, so load counters keep whatever they reached.
        DefaultImageIds = null;
        // Image heights and widths are separate string-keyed dictionaries; looking up the same key
        // in both gives one image's size, so both are released in consecutive lines.
        AllImageHeight = null;
        AllImageWidth = null;
        // The footer string arrays and FooterImageIds are cleared. FooterImageCount and
        // SelectedImage are ints and keep their values, so a count may still describe arrays that
        // are now null.
        FooterImageNames = null;
        FooterImageIds = null;
        FooterThumbnailNames = null;
        FooterThumbnailUrls = null;
        FooterImageCaptions = null;
        // The float array of scale rates is dropped while ScalingRateIndex, an int, is left as is;
        // any read of ScalingRate[ScalingRateIndex] after this point throws
        // NullReferenceException.
        ScalingRate = null;
        // Per-question answered flags and the all-sub-questions-checked flags are bool arrays; the
        // bools go with the arrays.
        UserAnswerStatus = null;
        IsAllSmallQuestionAnswer = null;
        // A List<bool> rather than an array, so it can grow as conditional questions are shown; it
        // is released the same way as the arrays.
        UserDisplayQuestion = null;
        // Dropping the outer dictionary releases each inner per-question dictionary of answer-type
        // strings in one step.
        AnswerTypeList = null;
        // The pulldown label array is cleared, but SelectedLabelCount, the int that goes with it,
        // is not, so the count and the array can disagree after this line.
        SelectedLabels = null;
        // SelectedModelAnswers, SelectedLimit and SelectedAnswerLength are int-keyed dictionaries
        // for the current pulldown question; they are dropped as whole maps.
        SelectedModelAnswers = null;
        SelectedLimit = null;
        SelectedAnswerLength = null;
        // Dictionary<int, List<List<string>>>. For question 4 with two sub-questions, [4][1] is
        // the list of texts chosen in the second one. Nothing here copies the user's choices out,
        // so saving must happen before destruction.
        EachUserSelectedAnswers = null;
        // Label arrays per question and sub-question are released; the string arrays inside become
        // unreachable unless another holder kept them.
        EachSelectedLabels = null;
        // Pattern counts per question are lists of ints; releasing them also removes the only
        // place this class keeps those counts.
        PatternLength = null;
        // A dictionary of three nested lists of strings, so this one assignment releases the whole
        // tree of model answers at once.
        EachSelectedModelAnswers = null;
        // The int arrays used for per-pattern answer counting are released, together with the
        // per-pattern label counts two lines below.
        EachSelectedLimit = null;
        // The branch subject names for conditional questions form a List<string> and are released
        // like the other lists.
        BranchQuestionName = null;
        EachSelectedLabelCount = null;
        // Each element under a question key is a list of string-array lists, so this line frees
        // three levels of containers at once.
        EachAnswerSpellingInconcistencies = null;
        // The word-input group starts here. WordMaxCharacter and CurrentSelectWordInputField are
        // ints and are not reset.
        WordModelAnswerDisplayText = null;
        WordInputFieldLength = null;
        // Holds the text the user typed into each word field. It is released without being copied
        // anywhere, so anything worth keeping has to be written out before the object is
        // destroyed.
        WordUserAnswers = null;
        // Caption, inside-tab and outside-tab texts are released together. WordAnswerInside holds
        // string arrays while the others hold lists, but each goes away the same way.
        WordAnswerCaptions = null;
        WordAnswerInside = null;
        WordAnswerOutside = null;
        // The list of WordTexts arrays per question is dropped; the WordTexts objects remain only
        // if something else refers to them.
        WordModelAnswers = null;
        WordInsideAnswerDescription = null;
        // NoPerticularFlag and NoPerticularGroup use the same int question key, one holding bool
        // arrays and the other lists of int arrays; they are dropped as a pair.
        NoPerticularFlag = null;
        NoPerticularGroup = null;
        // The correct-group index lists for answers of differing length are released with the
        // other word-answer data.
        WordCorrectGroupIndex = null;
        // A Dictionary<int, bool>. Unlike the plain bool fields of the class, these bools live
        // inside the dictionary and go away with this reference.
        AnotherAnswerFlag = null;
        // The essay group starts here. AnswerColumnCount and CurrentSelectEssayInputField are ints
        // and keep their values.
        EachEssayMaxCharacter = null;
        EssayAnswerLength = null;
        // The user's essay text per question is released without being copied, so any saving must
        // already have happened.
        EssayUserAnswers = null;
        EssayModelAnswers = null;
        // A List<int> of field numbers that went over the character limit; it is released, not
        // emptied, so a later read gets null rather than an empty list.
        EssayCharacterLimitOverNumberList = null;
        // AnswerInputMethod is one string for the screen, while CharacterRecognitionType holds one
        // string per question key; both are dropped.
        AnswerInputMethod = null;
        CharacterRecognitionType = null;
        // Memo strokes are Vector2 points in a two-level dictionary. Vector2 is a struct, so the
        // points are stored inside the lists and vanish with them, while HasMemo, a bool, stays as
        // it was.
        MemoUserPoints = null;
        // QuestionWritingField is assigned null, so it is a reference type;
        // HasQuestionWritingField, the bool beside it, keeps its value.
        QuestionWritingTitleAndText = null;
        // The handwriting points on the question field use the same layout as the memo points: a
        // question key, a sub-question index, then a point list.
        QuestionWritingUserPoints = null;
        // Only the dictionary of WritingImage values is dropped; nothing here calls any cleanup on
        // the WritingImage entries themselves.
        QuestionWritingUserImages = null;
        // The drag-and-drop group starts here. DragDropAnswerCount, DragImageCount and
        // DummyDragDropAnswerCount are ints and are left unchanged.
        DragImageIds = null;
        DragObjCaption = null;
        // The per-question lists of correct and user panel indexes are nested List<List<int>> and
        // are released whole.
        EachDropPanelIndexesList = null;
        // Under each question key sit three list levels of ints holding the move history. Dropping
        // the dictionary discards every recorded move, so nothing remains to step back through.
        EachDragDropUserAnswerHistories = null;
        // The dummy-correct flags are nested bool lists and are released with the other drag data.
        EachDragDropDummyFlagList = null;
        // The four size and position arrays for regular drop panels are cleared before the four
        // dummy ones; since no setter reads another field, swapping the two blocks would change
        // nothing.
        DropPanelWidth = null;
        DropPanelHeight = null;
        DropPanelTransformX = null;
        DropPanelTransformY = null;
        // The dummy panel sizes and positions are released as a separate set of four arrays.
        DummyDropPanelWidth = null;
        DummyDropPanelHeight = null;
        DummyDropPanelTransformX = null;
        DummyDropPanelTransformY = null;
        // Both answer index lists are dropped. CurrentDragPanelIndex and
        // CurrentDropAnswerPanelIndex are ints, and DragPanelFlag and IsDraggedMultipleTimes are
        // bools, so none of them is reset here.
        AnswerDropPanelIndexList = null;
        AnswerDummyDropPanelIndexList = null;
        // The marker group starts here. The question text and the user's marked text are separate
        // strings, cleared one after the other; MarkerModelTagCount, an int, is left as it is.
        MarkerText = null;
        UserMarkerText = null;
        // The lists of QuestionMarkerModelAnswerText and QuestionMarkerOtherAnswerText are
        // dropped; the objects in them are released only if nothing else holds them.
        MarkerModelAnswerTexts = null;
        MarkerOtherAnswerTexts = null;
        // The marked ranges and the newline tag positions are released together, since both
        // describe the same marker text.
        MarkerUserInputs = null;
        NewLineTagPos = null;
        // The marker histories per question are lists of strings and are discarded with the outer
        // dictionary.
        EachMarkerUserAnswerHistories = null;
        // PenColor is a list of strings, while PenCount and CurrentLineColor are ints; only the
        // list is released.
        PenColor = null;
        // The free-line group starts here. FreelineAnswerFieldCount and FreelineSelfGradeFlag are
        // value fields and stay as they were.
        FreelineModelAnswersPoints = null;
        // The latest user points per question are kept so that a temporary save can restore the
        // drawing; once nulled here, nothing in this object can restore them.
        FreelineUserAnswerPoints = null;
        LineType = null;
        // Each question key maps to three list levels of Vector2, so this single line discards
        // every recorded free-line stroke history.
        EachFreelineUserAnswerHistories = null;
        // Pass-through points and their bool results are released in consecutive lines.
        EachPassingPoints = null;
        IsPassingPointJudge = null;
        // Per-line direction flags, line weights and hit-area sizes are plain arrays; their values
        // go with the arrays.
        IgnoreLineDirectionFlag = null;
        FreelineModelLinesWeight = null;
        PassingPointShapeSizes = null;
        // CorrectShapeCenterPoints, CorrectShapeSizes and CorrectShapePoints describe the same
        // pass-through shapes by centre, size and outline points, so the three are dropped
        // together.
        CorrectShapeCenterPoints = null;
        CorrectShapeSizes = null;
        CorrectShapePoints = null;
        // The incorrect-shape set is released the same way as the correct set; the two sets are
        // independent, so clearing one has no effect on the other.
        IncorrectShapeCenterPoints = null;
        IncorrectShapeSizes = null;
        IncorrectShapePoints = null;
        // The shape type codes are nested int lists released with the shape data.
        ShapeTypesList = null;
        // The tap group starts here. TapAnswerFieldCount, an int, is not reset, though the
        // per-field count arrays are.
        TapModelAnswerCount = null;
        TapMaxLimit = null;
        // TapUserAnswers is a List<List<Vector2>> and TapUserAnswerEachQuestion maps a question
        // key to the same shape. If one was filled from the other by reference, clearing both
        // removes every path from this component to those lists.
        TapUserAnswers = null;
        TapUserAnswerEachQuestion = null;
        // Tap histories use three list levels of Vector2 under each question key and are discarded
        // as one.
        EachTapUserAnswerHistories = null;
        TapCircleCount = null;
        // Radii are floats in an array and go with it; TapCorrectCount and TapAnswerResult follow.
        TapUserAnswerRadius = null;
        TapCorrectCount = null;
        // The tap results are three nested levels of bool lists, all released through this single
        // reference.
        TapAnswerResult = null;
        // The connect-line group starts here. ConnectLineAnswerFieldCount, ConnectLinePanelCount
        // and ConnectLineCombinationNum are ints and survive. For example, 3 answer fields with a
        // panel count documented as twice that leave the value 6 behind.
        ConnectLineUpperTexts = null;
        ConnectLineLowerTexts = null;
        // The row type and relation ID arrays are released; these are per-panel arrays, not
        // dictionaries.
        ConnectLineRowType = null;
        ConnectLineRelationId = null;
        // The upper and lower image ID maps are two-level dictionaries and are freed whole.
        ConnectLineUpperImageIds = null;
        ConnectLineLowerImageIds = null;
        // The current top-row and bottom-row answer lists are dropped together so that neither
        // stays behind.
        ConnectLineUserAnswersTopRow = null;
        ConnectLineUserAnswersBottomRow = null;
        // The top and bottom history dictionaries hold List<List<int>> per question and are
        // released in consecutive lines.
        EachConnectTopUserAnswerHistories = null;
        EachConnectBottomUserAnswerHistories = null;
        // The per-question top and bottom answer maps are cleared as well, leaving this component
        // with no connect-line answers.
        ConnectLineUserAnswerTopEachQuestion = null;
        ConnectLineUserAnswerBottomEachQuestion = null;
        // Nulling this Dictionary<int, GameObject> does not destroy the buttons. A GameObject
        // lasts until Destroy is called on it or its scene unloads, so this line only forgets
        // them. SelectedTopRowValue and SelectedBottomRowValue are ints and are not reset.
        TopRowButtons = null;
        BottomRowButtons = null;
        // Judgement results and the dummy-drop results share the same nested layout and are
        // released as a pair.
        JudgementResultList = null;
        DummyDropAnswerResultList = null;
        // JudgeTypes and NoJudgeFlags are per-question bool arrays; the single NoJudgeFlag,
        // JudgeStatus and InputFieldSelectFlag are bools and keep their values.
        JudgeTypes = null;
        NoJudgeFlags = null;
        // The per-question counts for log sending are dropped with their array.
        MessageSendCount = null;

        // The evaluation axes are a List<int[]>, released as one reference.
        EvaluationAxes = null;
        // Links and LinkTitles are cleared, but LinksCount, an int, is not, so a loop bounded by
        // LinksCount over Links would throw NullReferenceException after this point.
        Links = null;
        LinkTitles = null;
        // Audio IDs and explanation image IDs per question are int-keyed string dictionaries
        // released together.
        AudioIds = null;
        ExplanationImageIds = null;
        // The question grouping lists are nested int lists and are discarded here.
        QuestionGroup = null;
        // These are the file-name-to-location maps for images and audio. After this line a lookup
        // throws NullReferenceException rather than reporting a missing key.
        AllImageUrls = null;
        AllAudioUrls = null;
        // This is the last reference released. The method ends without touching any bool or int
        // field, such as ModalWindowFlag, LoadAnimationFinishFlag or RequestStartFlag, which keep
        // whatever they were last set to.
        DrillPlanetLinks = null;
    }
}
