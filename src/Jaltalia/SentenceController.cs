/*
 * Provides the user-facing labels and messages through one abstract contract, Sentence, with
 * nested subclasses that each return their own Japanese wording for the same slots. The static
 * field sentence holds one Sentence instance, so whichever subclass is assigned there decides the
 * wording for every reader of that field. Most members are fixed strings. The parameterised ones
 * choose a variant from an exact-match string key, or build text from counts or a timestamp
 * string. DrametiaLowerSentence and MapMasterSentence derive from DrametiaUpperSentence and
 * override only some members, inheriting every other text unchanged.
 */
using System;
using UnityEngine;
namespace Jaltalia
{
    /// <summary>
    /// Acts only as a container: it has no instance members, just the shared static field and the
    /// nested Sentence hierarchy.
    /// </summary>
    public class SentenceController
    {
        /// <summary>
        /// Shared, process-wide text provider. As a static reference it is null until something
        /// assigns a Sentence subclass, so any member read through it before then throws
        /// NullReferenceException. Changing which subclass is assigned switches every text read
        /// through this field at once.
        /// </summary>
        public static Sentence sentence;

        /// <summary>
        /// Contract every wording set must fill completely, because all members are abstract.
        /// Adding a member here forces an override in MitabexSentence and DrametiaUpperSentence.
        /// DrametiaLowerSentence and MapMasterSentence then inherit DrametiaUpperSentence's version
        /// unless they override it too.
        /// </summary>
        public abstract class Sentence
        {
            /// <summary>
            /// The string-keyed methods in this contract choose text with exact, case-sensitive C#
            /// string switches. Any unmatched value, including null, falls to the default branch,
            /// so a wrong key quietly gives the fallback text rather than an error.
            /// </summary>
            public abstract string TabText(string status);
            public abstract string MainPanelTittleText { get; }
            public abstract string ToggleUnsubmittedText { get; }
            public abstract string ToggleSubmittedText { get; }
            public abstract string DeadlineText { get; }
            public abstract string ContentText { get; }
            public abstract string HomeworkNothingText { get; }
            public abstract string DeadlineExplanationText { get; } 
            public abstract string FooterPanelTittleText { get; } 
            public abstract string LatestStudyDayText { get; } 
            public abstract string PreContentText { get; } 
            public abstract string NotLearnedText { get; } 
            public abstract string Dropdowntext { get; } 
            public abstract string WorkbookInfoText { get; } 
            public abstract string BookShelfText { get; } 
            public abstract string UnavailableText { get; } 
            public abstract string OutlineText { get; }
            public abstract string CorrectAanswerRateText { get; }
            public abstract string AnswerRateText { get; }
            public abstract string ReviewText { get; } 
            public abstract string NoAnnounceText { get; } 
            public abstract string NextQuestionText { get; }
            public abstract string PreQuestionText { get; }
            public abstract string DashboadButtonCloseText { get; }
            public abstract string QuestionButtonCloseText { get; }
            public abstract string StartQuestionText { get; }
            public abstract string ReviewQuestionText { get; }
            public abstract string QuestionNumTitleText { get; }
            /// <summary>
            /// Builds the question-count label from count. No range check is made, so zero or a
            /// negative count is simply printed.
            /// </summary>
            public abstract string QuestionNumText(int count);
            public abstract string TimeTrialPanelImageText { get; }
            public abstract string AttentionText { get; }
            public abstract string ResultHeaderText { get; }
            public abstract string ResultButtonText { get; }
            /// <summary>
            /// Receives the creation time as an already formatted string. Each override decides how
            /// much of it to keep; see the DrametiaUpperSentence version, which parses it.
            /// </summary>
            public abstract string ResuletDateText(string created_at);
            public abstract string ResultTimeTrialText { get; }
            public abstract string RelatedPageTitleText { get; }
            public abstract string NoResultText { get; }
            public abstract string NextButtonText { get; }
            public abstract string GradeButtonText { get; }
            public abstract string SelectExplanationText(string status);
            public abstract string OverWarningText { get; }
            public abstract string HandlerText(string status);
            public abstract string BackToText(string status);
            public abstract string DisplayAnswerText { get; }
            /// <summary>
            /// status chooses between the "unanswered questions remain" wording and the "all
            /// answered" wording, and both embed answerCnt and questionCnt. Nothing checks that
            /// answerCnt is at most questionCnt.
            /// </summary>
            public abstract string PopupDisplayText(string status,int answerCnt,int questionCnt);
            public abstract string GradeResultButtonText { get; }
            public abstract string DescAndReviewText(string status);
            public abstract string JudgeText(string status);
            public abstract string AnswerLineText { get; }
            public abstract string RequiredPointsText { get; }
            public abstract string ModelAnswerModalButtonText { get; }
            public abstract string SelfGradeText { get; }
            /// <summary>
            /// status selects a failure reason in MitabexSentence. The Drametia overrides ignore it
            /// and always return the same message.
            /// </summary>
            public abstract string SendFailedText(string status);
            public abstract string GradeResultTitleText { get; }
            public abstract string GradeResultTimeText { get; }
            public abstract string GradeResultQuestionText { get; }
            public abstract string GradeResultResAndAnsText(string status);
            public abstract string GradeResultBackToText(string status);
            public abstract string GradeResultNextToText(string status);
            public abstract string GradeResultSlideText { get; }
            public abstract string EnglishRecognizeErrorText { get; }
            public abstract string MathRecognizeErrorText { get; }
            public abstract string JapaneseRecognizeErrorText { get; }
        }

        /// <summary>
        /// Wording set written in standard kanji-and-kana Japanese. It implements every Sentence
        /// member directly, with no inheritance between wording sets.
        /// </summary>
        public class MitabexSentence : Sentence
        {
            /// <summary>
            /// Keys are "dashboad", "workbook" and "announce", spelled exactly like that. Any other
            /// value, including the "dashboard" spelling used by BackToText, gives the settings-tab
            /// label.
            /// </summary>
            public override string TabText(string status)
            {
                switch (status)
                {
                    case "dashboad":
                        return "ダッシュボード";
                    case "workbook":
                        return "教材一覧";
                    case "announce":
                        return "お知らせ";
                    default:
                        return "設定";
                }
            }

            public override string MainPanelTittleText => "課題";

            public override string ToggleUnsubmittedText => "未 提 出：";

            public override string ToggleSubmittedText => "提 出 済：";

            public override string DeadlineText => "提出期限";

            public override string ContentText => "内容";

            public override string HomeworkNothingText => "設定されている課題はありません。";

            public override string DeadlineExplanationText => "提出期限が90日前以降の課題が表示されます";

            public override string FooterPanelTittleText => "最後に学習した問題";

            public override string LatestStudyDayText => "最終学習日";

            public override string PreContentText => "前回内容";

            public override string NotLearnedText => "学習履歴はありません。";

            public override string Dropdowntext => "全教材";

            public override string WorkbookInfoText => "表示教材：";

            public override string BookShelfText => "教材一覧へ";

            public override string UnavailableText => "現在、利用できる教材はありません。";

            public override string OutlineText => "目次";

            /// <summary>
            /// The two trailing spaces are part of the returned label, and the same pattern appears
            /// in AnswerRateText and ResultTimeTrialText.
            /// </summary>
            public override string CorrectAanswerRateText => "正解率  ";

            public override string AnswerRateText => "解答率  ";

            public override string ReviewText => "解き直し";

            public override string NoAnnounceText => "お知らせはありません。";

            public override string NextQuestionText => "次の問題へ";

            public override string PreQuestionText => "前の問題へ";

            public override string DashboadButtonCloseText => "ダッシュボードへ";

            public override string QuestionButtonCloseText => "問題一覧へ";

            public override string StartQuestionText => "問題を解く";

            public override string ReviewQuestionText => "解き直す";

            public override string QuestionNumTitleText => "問題数";
            
            /// <summary>
            /// Example: count 12 gives "全 12 問". The int is converted through string concatenation.
            /// </summary>
            public override string QuestionNumText(int count)
            {
                return "全 " + count + " 問";
            }

            public override string TimeTrialPanelImageText => "解答目安時間";
                                                                   
            public override string AttentionText => "解答情報が表示されない場合、\n時間を空けてリロードしてください。";

            public override string ResultHeaderText => "解答結果";

            public override string ResultButtonText => "解答結果をみる";

            /// <summary>
            /// Appends a suffix to created_at unchanged. A null created_at concatenates as empty,
            /// so the result is just the suffix.
            /// </summary>
            public override string ResuletDateText(string created_at)
            {
                return created_at + "の解答結果";
            }

            public override string ResultTimeTrialText => "解答時間  ";

            public override string RelatedPageTitleText => "教科書関連ページ";

            public override string NoResultText => "解答結果はありません。";

            public override string NextButtonText => "次へ";

            public override string GradeButtonText => "採点する";

            /// <summary>
            /// Only "answer" selects the answer-by-number hint. Every other status gets the
            /// check-by-number hint.
            /// </summary>
            public override string SelectExplanationText(string status)
            {
                switch (status)
                {
                    case "answer":
                        return "問題番号を選択して解答することもできます";
                    default:
                        return "問題番号を選択して確認することもできます";
                }
            }

            public override string OverWarningText => "入力可能な最大文字数を超えている解答欄があります。";

            /// <summary>
            /// "draw" and "scale" name the two modes. Any other status yields the label for
            /// returning to the standard view.
            /// </summary>
            public override string HandlerText(string status)
            {
                switch (status)
                {
                    case "draw":
                        return "描画モード";
                    case "scale":
                        return "拡大モード";
                    default:
                        return "標準表示に戻す";
                }
            }

            /// <summary>
            /// Keys here are "list" and "dashboard". Everything else asks about returning to the
            /// question-detail screen.
            /// </summary>
            public override string BackToText(string status)
            {
                switch (status)
                {
                    case "list":
                        return "問題一覧画面に戻りますか？";
                    case "dashboard":
                        return "ダッシュボード画面に戻りますか？";
                    default:
                        return "問題詳細画面に戻りますか？";
                }
            }

            public override string DisplayAnswerText => "解答";

            /// <summary>
            /// Builds the string by concatenation. Example: status "not_answer", answerCnt 3,
            /// questionCnt 10 ends with "解答済み： 3 / 10問". Any other status gives the all-answered
            /// text with the same counter line.
            /// </summary>
            public override string PopupDisplayText(string status, int answerCnt, int questionCnt)
            {
                switch (status)
                {
                    case "not_answer":
                        return "未解答の問題があります。\n採点を開始してもよろしいですか？\n解答済み： " + answerCnt + " / " + questionCnt + "問";
                    default:
                        return "全ての設問を解答済みです。\n採点を開始してもよろしいですか？\n解答済み： " + answerCnt + " / " + questionCnt + "問";
                }
            }

            public override string GradeResultButtonText => "終了する";

            public override string DescAndReviewText(string status)
            {
                switch (status)
                {
                    case "description":
                        return "解説";
                    default:
                        return "解き直し";
                }
            }

            public override string JudgeText(string status)
            {
                switch (status)
                {
                    case "correct":
                        return "正解";
                    default:
                        return "不正解";
                }
            }

            public override string AnswerLineText => "自分の解答　：実線\n正解　　　　：点線";

            public override string RequiredPointsText => "必須ポイント：●";

            public override string ModelAnswerModalButtonText => "正解表示";

            public override string SelfGradeText => "未採点の設問があります";

            /// <summary>
            /// Only "no_response" produces the connect-to-the-internet message. Every other status
            /// gets the resend-later message.
            /// </summary>
            public override string SendFailedText(string status)
            {
                switch (status)
                {
                    case "no_response":
                        return "解答の送信に失敗しました。\nインターネットに接続してください。";
                    default:
                        return "解答の送信に失敗しました。\nしばらく経ってから、解答を再送してください。";

                }
            }

            public override string GradeResultTitleText => "採 点 結 果";

            public override string GradeResultTimeText => "解答時間";

            public override string GradeResultQuestionText => "問題";

            /// <summary>
            /// "result" gives the correct-rate label and anything else gives the answer-rate label.
            /// Both end in two spaces, like CorrectAanswerRateText and AnswerRateText.
            /// </summary>
            public override string GradeResultResAndAnsText(string status)
            {
                switch (status)
                {
                    case "result":
                        return "正解率  ";
                    default:
                        return "解答率  ";
                }
            }

            public override string GradeResultBackToText(string status)
            {
                switch (status)
                {
                    case "dashboard":
                        return "ダッシュボードへ戻る";
                    default:
                        return "問題一覧へ戻る";
                }
            }

            /// <summary>
            /// "normal" gives the next-question label. Any other status gives the next-review
            /// label.
            /// </summary>
            public override string GradeResultNextToText(string status)
            {
                switch (status)
                {
                    case "normal":
                        return "次の問題へ";
                    default:
                        return "次の復習を解く";
                }
            }

            public override string GradeResultSlideText => "到達度";

            /// <summary>
            /// These three recognition messages join their two sentences with Environment.NewLine,
            /// whose value depends on the runtime platform. Other multi-line texts here embed a
            /// literal "\n" instead.
            /// </summary>
            public override string EnglishRecognizeErrorText => "英単語の認識に失敗しました。" + Environment.NewLine + "英単語が正しく記載されているか確認してください。";

            public override string MathRecognizeErrorText => "数式の認識に失敗しました。" + Environment.NewLine + "数式が正しく記載されているか確認してください。";

            public override string JapaneseRecognizeErrorText => "日本語の認識に失敗しました。" + Environment.NewLine + "日本語が正しく記載されているか確認してください。";
        }

        /// <summary>
        /// Wording set that leans on hiragana and shorter phrasing. It is also the base class for
        /// DrametiaLowerSentence and MapMasterSentence, so changes here reach both of them wherever
        /// they do not override.
        /// </summary>
        public class DrametiaUpperSentence : Sentence
        {
            /// <summary>
            /// Same keys as MitabexSentence.TabText, with "ホーム" for the dashboard tab.
            /// MapMasterSentence overrides this method to change only that entry.
            /// </summary>
            public override string TabText(string status)
            {
                switch (status)
                {
                    case "dashboad":
                        return "ホーム";
                    case "workbook":
                        return "きょうざい";
                    case "announce":
                        return "おしらせ";
                    default:
                        return "せってい";
                }
            }

            public override string MainPanelTittleText => "かだい";

            public override string ToggleUnsubmittedText => "まだ　　：";

            public override string ToggleSubmittedText => "おわった：";

            public override string DeadlineText => "きげん";

            public override string ContentText => "内よう";

            public override string HomeworkNothingText => "かだいがありません。";

            public override string DeadlineExplanationText => "きげんが 90日まえ より あとの 「かだい」をひょうじ";

            public override string FooterPanelTittleText => "きろく";

            public override string LatestStudyDayText => "とりくんだ日";

            public override string PreContentText => "内よう";

            public override string NotLearnedText => "きろくがありません。";

            public override string Dropdowntext => "ぜんぶ";

            public override string WorkbookInfoText => "きょうざい：";

            public override string BookShelfText => "きょうざい";

            public override string UnavailableText => "きょうざいがありません。";

            public override string OutlineText => "さがす";

            public override string CorrectAanswerRateText => "できた  ";

            public override string AnswerRateText => "といた  ";

            public override string ReviewText => "ときなおし";

            public override string NoAnnounceText => "おしらせはありません。";

            public override string NextQuestionText => "つぎ";

            public override string PreQuestionText => "まえ";

            public override string DashboadButtonCloseText => "ホーム";

            public override string QuestionButtonCloseText => "いちらん";

            public override string StartQuestionText => "はじめる";

            public override string ReviewQuestionText => "ときなおし";

            public override string QuestionNumTitleText => "問題数";

            /// <summary>
            /// Same format as MitabexSentence: count 4 gives "全 4 問". DrametiaLowerSentence
            /// overrides it with a kana-only form.
            /// </summary>
            public override string QuestionNumText(int count)
            {
                return "全 " + count + " 問";
            }

            public override string TimeTrialPanelImageText => "かかる時間";

            public override string AttentionText => "かいとうじょうほうがひょうじされない場合、\n時間を空けてリロードしてください。";

            public override string ResultHeaderText => "けっか";

            public override string ResultButtonText => "けっかをみる";

            /// <summary>
            /// Keeps the part of created_at before the first "分" and turns every "時" into a colon.
            /// Example: "10時30分" has "分" at index 5, so Substring gives "10時30", which becomes
            /// "10:30". If "分" is absent, IndexOf returns -1 and Substring throws
            /// ArgumentOutOfRangeException. A null created_at throws before that.
            /// DrametiaLowerSentence inherits this parsing, and MapMasterSentence replaces it.
            /// </summary>
            public override string ResuletDateText(string created_at)
            {
                return created_at.Substring(0, created_at.IndexOf("分")).Replace("時", ":");
            }
            
            public override string ResultTimeTrialText => "かかった時間  ";

            public override string RelatedPageTitleText => "教科書ページ";

            public override string NoResultText => "けっかは ありません。";

            public override string NextButtonText => "つぎへ";

            public override string GradeButtonText => "こたえあわせ";

            public override string SelectExplanationText(string status)
            {
                switch (status)
                {
                    case "answer":
                        return "ばんごうを えらんで こたえることも できます";
                    default:
                        return "ばんごうを えらんで みることも できます";
                }
            }

            /// <summary>
            /// Unlike the MitabexSentence version, this warning adds a second line asking the user
            /// to review the answer.
            /// </summary>
            public override string OverWarningText => "文字が多すぎるこたえがあります。\nこたえを見直してください。";

            public override string HandlerText(string status)
            {
                switch (status)
                {
                    case "draw":
                        return "書く";
                    case "scale":
                        return "ズーム";
                    default:
                        return "ズームをもどす";
                }
            }

            /// <summary>
            /// Ignores status and always returns the same generic "go back?" question, whatever
            /// screen is meant.
            /// </summary>
            public override string BackToText(string status)
            {
                return "もどりますか？";
            }

            public override string DisplayAnswerText => "こたえ";

            /// <summary>
            /// Uses string.Format with {0} for answerCnt and {1} for questionCnt. Example:
            /// "not_answer", 7 and 9 ends with "答えた問題： 7 / 9問". Any other status gives the shorter
            /// confirmation with the same counter line.
            /// </summary>
            public override string PopupDisplayText(string status, int answerCnt, int questionCnt)
            {
                switch (status)
                {
                    case "not_answer":
                        return string.Format("まだ答えていない問題があります。\nこのまま答え合わせを\nしてもよいですか？\n答えた問題： {0} / {1}問", answerCnt, questionCnt);
                    default:
                        return string.Format("答え合わせをしてもよいですか？\n答えた問題： {0} / {1}問", answerCnt, questionCnt);

                }
            }

            public override string GradeResultButtonText => "おわる";

            public override string DescAndReviewText(string status)
            {
                switch (status)
                {
                    case "description":
                        return "かいせつ";
                    default:
                        return "ときなおし";
                }
            }

            public override string JudgeText(string status)
            {
                switch (status)
                {
                    case "correct":
                        return "せいかい";
                    default:
                        return "ふせいかい";
                }
            }

            public override string AnswerLineText => "自分のこたえ　：線\nせいかい　　　：点線";

            public override string RequiredPointsText => "ひっすポイント：●";

            public override string ModelAnswerModalButtonText => "せいかいを見る";

            public override string SelfGradeText => "自分で答え合わせをする\n問題がのこっています";

            /// <summary>
            /// status is not read, so every send failure shows the same wait-and-resend message.
            /// </summary>
            public override string SendFailedText(string status)
            {
                return "こたえをおくれませんでした。\nしばらくまってから、もう一度\nおくってください。";
            }

            public override string GradeResultTitleText => "けっか";

            public override string GradeResultTimeText => "かかった時間";

            public override string GradeResultQuestionText => "問題";

            /// <summary>
            /// The "result" label begins with a full-width space, while the other label does not.
            /// </summary>
            public override string GradeResultResAndAnsText(string status)
            {
                switch (status)
                {
                    case "result":
                        return "　できた  ";
                    default:
                        return "こたえた  ";
                }
            }

            public override string GradeResultBackToText(string status)
            {
                switch (status)
                {
                    case "dashboard":
                        return "ホームにもどる";
                    default:
                        return "いちらんにもどる";
                }
            }

            public override string GradeResultNextToText(string status)
            {
                switch (status)
                {
                    case "normal":
                        return "つぎの問題";
                    default:
                        return "つぎのふくしゅう";
                }
            }

            public override string GradeResultSlideText => "とうたつど";

            public override string EnglishRecognizeErrorText => "英単語をにんしきできませんでした。" + Environment.NewLine + "英単語が正しく書かれていることを確認してください。";

            public override string MathRecognizeErrorText => "数式をにんしきできませんでした。" + Environment.NewLine + "数式が正しく書かれていることを確認してください。";

            public override string JapaneseRecognizeErrorText => "日本語をにんしきできませんでした。" + Environment.NewLine + "日本語が正しく書かれていることを確認してください。";
        }
        
        /// <summary>
        /// Respaced, mostly kana variant of DrametiaUpperSentence. It overrides only the texts
        /// listed here, so TabText, BackToText, JudgeText, GradeResultResAndAnsText and the
        /// created_at parsing in ResuletDateText all come unchanged from the base.
        /// </summary>
        public class DrametiaLowerSentence : DrametiaUpperSentence
        {
            public override string ContentText => "ないよう";

            public override string HomeworkNothingText => "かだいが ありません。";

            public override string PreContentText => "ないよう";

            public override string NotLearnedText => "きろくが ありません。";

            public override string UnavailableText => "きょうざいが ありません。";

            public override string NoAnnounceText => "おしらせは ありません。";

            public override string QuestionNumTitleText => "もんだいすう";

            /// <summary>
            /// Drops the kanji framing: count 4 gives "4 もん".
            /// </summary>
            public override string QuestionNumText(int count)
            {
                return count + " もん";
            }

            public override string TimeTrialPanelImageText => "かかる じかん";

            public override string AttentionText => "かいとうじょうほうが でないときは、\nすこしまって リロードしてください。";

            public override string ResultButtonText => "けっかを みる";

            public override string OverWarningText => "もじが おおすぎる こたえが あります。\nこたえを みなおして ください。";

            /// <summary>
            /// Same keys and first two labels as the base class. Only the default text differs, by
            /// an added space.
            /// </summary>
            public override string HandlerText(string status)
            {
                switch (status)
                {
                    case "draw":
                        return "書く";
                    case "scale":
                        return "ズーム";
                    default:
                        return "ズームを もどす";
                }
            }

            /// <summary>
            /// Same branching and {0}/{1} placeholders as the base. Example: "not_answer", 2 and 5
            /// ends with "こたえたもんだい： 2 / 5もん".
            /// </summary>
            public override string PopupDisplayText(string status, int answerCnt, int questionCnt)
            {
                switch (status)
                {
                    case "not_answer":
                        return string.Format("まだ こたえて いない\nもんだいが あります。\nこのまま こたえあわせを\nしても よいですか？\nこたえたもんだい： {0} / {1}もん", answerCnt, questionCnt);
                    default:
                        return string.Format("こたえあわせを しても よいですか？\nこたえた もんだい： {0} / {1}もん", answerCnt, questionCnt);
                }
            }

            public override string AnswerLineText => "じぶんのこたえ：せん\nせいかい　　　：てんせん";

            public override string ModelAnswerModalButtonText => "せいかいを みる";

            public override string SelfGradeText => "じぶんで こたえあわせを する\nもんだいが のこっています";

            /// <summary>
            /// Like the base, it ignores status and returns one fixed message.
            /// </summary>
            public override string SendFailedText(string status)
            {
                return "こたえを おくれませんでした。\nしばらく まってから、もういちど\nおくってください。";
            }

            public override string GradeResultTimeText => "かかった じかん";

            public override string GradeResultQuestionText => "もんだい";

            /// <summary>
            /// "dashboard" selects the home label. Everything else selects the list label.
            /// </summary>
            public override string GradeResultBackToText(string status)
            {
                switch (status)
                {
                    case "dashboard":
                        return "ホームに もどる";
                    default:
                        return "いちらんに もどる";
                }
            }

            /// <summary>
            /// "normal" selects the next-question label. Any other status selects the next-review
            /// label.
            /// </summary>
            public override string GradeResultNextToText(string status)
            {
                switch (status)
                {
                    case "normal":
                        return "つぎのもんだい";
                    default:
                        return "つぎのふくしゅう";
                }
            }

            /// <summary>
            /// Like the base class, these three messages use Environment.NewLine between their two
            /// sentences.
            /// </summary>
            public override string EnglishRecognizeErrorText => "えいたんごをにんしきできませんでした。" + Environment.NewLine + "えいたんごが正しくかけていることをかくにんしてください。";

            public override string MathRecognizeErrorText => "すうしきをにんしきできませんでした。" + Environment.NewLine + "すうしきが正しくかけていることをかくにんしてください。";

            public override string JapaneseRecognizeErrorText => "にほんごをにんしきできませんでした。" + Environment.NewLine + "にほんごが正しくかけていることをかくにんしてください。";
        }

        /// <summary>
        /// Derives from DrametiaUpperSentence and changes only the dashboard-related wording and
        /// the result-date text. Every other member, including the Drametia BackToText and
        /// SendFailedText that ignore status, is inherited.
        /// </summary>
        public class MapMasterSentence : DrametiaUpperSentence
        {
            /// <summary>
            /// Identical to the base TabText except that "dashboad" maps to "ダッシュボード" instead of
            /// "ホーム".
            /// </summary>
            public override string TabText(string status)
            {
                switch (status)
                {
                    case "dashboad":
                        return "ダッシュボード";
                    case "workbook":
                        return "きょうざい";
                    case "announce":
                        return "おしらせ";
                    default:
                        return "せってい";
                }
            }

            public override string DashboadButtonCloseText => "ダッシュボード";

            /// <summary>
            /// Replaces the base class's "分"-based trimming with plain concatenation, so any
            /// created_at shape is accepted without throwing. Example: "10時30分" becomes
            /// "10時30分のけっか".
            /// </summary>
            public override string ResuletDateText(string created_at)
            {
                return created_at + "のけっか";
            }

            /// <summary>
            /// Only the "dashboard" text differs from the base class. The default list text is the
            /// same as in DrametiaUpperSentence.
            /// </summary>
            public override string GradeResultBackToText(string status)
            {
                switch (status)
                {
                    case "dashboard":
                        return "ダッシュボードに戻る";
                    default:
                        return "いちらんにもどる";
                }
            }
        }
    }
}
