/*
 * Scrolls the footer by one image step when Prev or Next is pressed. OnClick finds the sibling
 * buttons and the Scrollbar by name under its parent and moves the scrollbar value by 1 /
 * FooterImageCount. With more than four images it disables Prev at the start and Next at the end.
 */
using UnityEngine;
using UnityEngine.UI;

public class FooterMoveButton : MonoBehaviour
{
    private Manager manager;

    void Start()
    {
        manager = FindObjectOfType<Manager>();
    }

    void OnDestroy()
    {
        manager = null;
    }

    //ボタンを押された際の処理
    public void OnClick(int num)
    {
        int maxviewimage = 4; //とりあえず変更しやすいように
        GameObject parentobj = this.gameObject.transform.parent.gameObject;
        GameObject prevobj = parentobj.transform.Find("PrevImageButton").gameObject;
        GameObject nextobj = parentobj.transform.Find("NextImageButton").gameObject;

        GameObject scrollbarobj = parentobj.transform.Find("Scrollbar").gameObject;
        // Example: with 8 images one step is 0.125, so pressing Prev at value 0.125 reaches 0,
        // which then disables Prev.
        float scrlnum = 1f / manager.FooterImageCount;

        //移動
        if (num == 0)
        {//Prevボタンの時
            // Here 0 means Prev and 1 means Next. Any other value moves nothing but still
            // refreshes the buttons below.
            if (scrollbarobj.GetComponent<Scrollbar>().value > 0)
            {
                scrollbarobj.GetComponent<Scrollbar>().value -= scrlnum;
            }
        }
        else if (num == 1)
        {//Nextボタンの時
            if (scrollbarobj.GetComponent<Scrollbar>().value < 1)
            {
                scrollbarobj.GetComponent<Scrollbar>().value += scrlnum;
            }
        }

        //値が0の時はPrevボタン押させないでNextを押せるように、1の時は逆に。
        if (maxviewimage < manager.FooterImageCount)
        {
            if (scrollbarobj.GetComponent<Scrollbar>().value <= 0)
            {
                prevobj.GetComponent<Button>().interactable = false;
            }
            else
            {
                prevobj.GetComponent<Button>().interactable = true;
            }

            if (1 <= scrollbarobj.GetComponent<Scrollbar>().value)
            {
                nextobj.GetComponent<Button>().interactable = false;
            }
            else
            {
                nextobj.GetComponent<Button>().interactable = true;
            }
        }
    }
}
