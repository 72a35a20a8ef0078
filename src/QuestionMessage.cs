/*
 * Fills and toggles a question header. Bind shows the date and both backgrounds, resets the header
 * to its collapsed state, and writes the four texts. The second text goes to the TEXDraw field
 * when isLatex is true and to the TMP field otherwise, and only the used one is shown. PullDown
 * switches between collapsed and expanded based on imgHeadExt's active state. Unbind hides the
 * date and backgrounds but leaves the texts and pull-down images as they are.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestionMessage : MonoBehaviour
{
    [SerializeField]
    TMP_Text textHead1 = null;
    [SerializeField]
    TMP_Text textHead2 = null;
    [SerializeField]
    TMP_Text textHead4 = null;
    [SerializeField]
    TEXDraw texDrawHead2 = null;
    [SerializeField]
    TEXDraw texDrawHead3 = null;
    [SerializeField]
    Text textHeadDate = null;
    [SerializeField]
    GameObject imgHeadExt = null;
    [SerializeField]
    GameObject imgPullDown1 = null;
    [SerializeField]
    GameObject imgPullDown2 = null;
    [SerializeField]
    GameObject imgHeadBg1 = null;
    [SerializeField]
    GameObject imgHeadBg2 = null;

    public void PullDown()
    {
        // imgHeadExt's state decides the branch, and the two arrow images are always set opposite
        // to each other, so exactly one of them shows.
        if (imgHeadExt.activeSelf == false)
        {
            imgPullDown1.SetActive(false);
            imgPullDown2.SetActive(true);
            imgHeadExt.SetActive(true);
        }
        else
        {
            imgPullDown1.SetActive(true);
            imgPullDown2.SetActive(false);
            imgHeadExt.SetActive(false);
        }
    }

    public void Bind(string text1, string text2, string text3, string text4, string textDate, bool isLatex)
    {
        this.textHeadDate.gameObject.SetActive(true);
        this.textHeadDate.text = textDate;
        this.imgHeadBg1.SetActive(true);
        // Bind always starts collapsed, even if the header was expanded before it was bound again.
        this.imgPullDown1.SetActive(true);
        this.imgPullDown2.SetActive(false);
        this.imgHeadExt.SetActive(false);
        this.imgHeadBg2.SetActive(true);
        this.textHead1.text = text1;
        // Only the second text has two possible renderers. The third always goes to TEXDraw and
        // the fourth always to TMP.
        if (isLatex)
        {
            this.texDrawHead2.text = text2;
            this.texDrawHead2.gameObject.SetActive(true);
            textHead2.gameObject.SetActive(false);
        }
        else
        {
            this.textHead2.text = text2;
            this.texDrawHead2.gameObject.SetActive(false);
            this.textHead2.gameObject.SetActive(true);
        }
        this.texDrawHead3.text = text3;
        this.textHead4.text = text4;
    }
    public void Unbind()
    {
        this.textHeadDate.gameObject.SetActive(false);
        this.imgHeadBg1.SetActive(false);
        this.imgHeadBg2.SetActive(false);
    }

    private void OnDestroy()
    {
        textHead1 = null;
        textHead2 = null;
        textHead4 = null;
        texDrawHead2 = null;
        texDrawHead3 = null;
        textHeadDate = null;
        imgHeadExt = null;
        imgPullDown1 = null;
        imgPullDown2 = null;
        imgHeadBg1 = null;
        imgHeadBg2 = null;
    }
}
