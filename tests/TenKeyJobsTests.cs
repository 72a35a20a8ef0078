using UnityEngine;
using Xunit;

// J56's ten-key input: the number pad of a math answer field on the host's path.
public class TenKeyJobsTests : HostJob
{
    const string Field = "NoSkillAnswerCanvas/CommonAnswerPanel/ViewPort/Content/AnswerFieldPanel0-1/Container/AnswerField";
    const string Pad = "TenKeyCanvas(Clone)/TenKeyPanel/";

    // なんでもドリル 1's first question (2 + 2) has a math field whose model answer is a number: tapping it opens the pad,
    // whose keys type a fraction into the field's formula; the app saves it as the answer.
    [Fact]
    public void J56_TheTenKeyTypesIntoTheMathFieldAndTheAnswerIsSaved()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        StartTerm("5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01", "b1", "c1", "s1", "t1");
        Run("wait 1");
        Assert.Null(GameObject.Find("TenKeyCanvas(Clone)"));
        Run("click " + Field, "wait 0.2");
        Assert.NotNull(GameObject.Find("TenKeyCanvas(Clone)"));
        foreach (string key in new[] { "Key1", "Fraction", "Key3", "Denominator", "Key5", "Backspace", "Key4", "FractionEnd" })
            Run("click " + Pad + key);
        Run("wait 0.5");
        Assert.Contains("1\\\\frac{3}{4}", PlayerPrefs.GetString("AnswerSaveData"));
        Run("click " + Pad + "Enter", "wait 0.2");
        Assert.Null(GameObject.Find("TenKeyCanvas(Clone)"));
    }
}
