using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Jaltalia;
using Jaltalia.Toc;
using UnityEngine;
using Xunit;

// StringConverter's text edits and the contents block level's layout and clone.
public class UiClassTests
{
    // NoSkillQuestionAnswerPanel.patternFraction: the form a fraction answer field accepts.
    const string PatternFraction = @"^(?:-)?(?:[0-9]+)?\\frac\{\d+\}\{\d+\}+$";

    [Fact]
    public void StringConverterEditsQuestionTexts()
    {
        var sc = new StringConverter();
        // Several ruby runs in one text, as MapMasterNoticesCanvas writes them: each keeps its base.
        Assert.Equal("問題を解き進めよう！", sc.RemoveRubyTag("<ruby=もんだい>問題</ruby>を<ruby=と>解</ruby>き<ruby=すす>進</ruby>めよう！"));
        Assert.Equal("地図", sc.RemoveRubyTag("<r=ちず>地図</r>"));

        // A LaTeX model answer becomes what the ten key types, so the answer pattern accepts it.
        string answer = sc.EditLaTexText(" $1\\dfrac{1}{2}$ ");
        Assert.Equal("1\\frac{1}{2}", answer);
        Assert.Matches(PatternFraction, answer);

        // Question prose keeps its formulas without delimiters; an escaped dollar and a \\[..] break stay.
        Assert.Equal("次の計算をしなさい。\n\\frac{1}{2}+\\frac{1}{3}=x円は\\$ \\\\[2pt]",
            sc.EditLaTexTextForDisplay("次の計算をしなさい。\r\n$\\frac{1}{2}+\\frac{1}{3}$=\\(x\\)円は\\$ \\\\[2pt]"));

        Assert.Equal("x^{ 2 } + a_{ n }", sc.RemoveSpaceAboutCaretOrUnderbar("x ^ { 2 } + a _ { n }"));
        Assert.Equal("とうきょう", sc.EditText(" <u>とうきょう</u> "));
    }

    [Fact]
    public void BlockItemStacksChaptersAndClonesEmpty()
    {
        var terms = Enumerable.Range(0, 3).Select(i => new TermItem("t" + i, null, null, null, null, null, false)).ToList();
        // A named section of 3 terms: 2 rows, 2*102 + 5 + 5 + 100 = 314; its chapter 159 + 314 + 5 + 36 = 514.
        var chapter = new ChapterItem("c", null, null, null, new List<SectionItem> { new SectionItem("s", "s", null, terms) });
        var block = new BlockItem("b", "B", new List<ChapterItem> { chapter, chapter });
        Assert.Equal(100 + 2 * (514 + 5), block.TotalSize.y);

        // ShowSelectedItem fills the clone after cloning: its size must count what was added.
        BlockItem clone = block.Clone();
        Assert.Equal(("b", "B", 0), (clone.Id, clone.Name, clone.Chapters.Count));
        clone.Chapters.Add(chapter.Clone());
        clone.Chapters[0].Sections.Add(chapter.Sections[0].Clone());
        Assert.Equal(100 + 514 + 5, clone.TotalSize.y);
    }
}
