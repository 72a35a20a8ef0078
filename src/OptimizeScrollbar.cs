/*
 * Polls the Manager each frame and, when its current question index differs from the cached one,
 * snaps the attached Scrollbar to its top or left end, then caches the new index.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptimizeScrollbar : MonoBehaviour
{
    private Manager manager;
    private string scrollbarDirection;

    private int holdQuestionNumber;

    private void Start()
    {
        manager = FindObjectOfType<Manager>();
        // Direction is kept as its enum name; only BottomToTop and LeftToRight are handled, so
        // other directions never move.
        scrollbarDirection = gameObject.GetComponent<Scrollbar>().direction.ToString();
        holdQuestionNumber = manager.CurrentQuestionIndex;

    }

    private void Update()
    {
        InitScrollbarPosition();
    }

    private void InitScrollbarPosition()
    {
        // 問題が切り替わる時
        if (holdQuestionNumber != manager.CurrentQuestionIndex)
        {
            // スクロールバーの位置を上にする
            if (scrollbarDirection == "BottomToTop")
            {
                // For BottomToTop, value 1 is the top end.
                gameObject.GetComponent<Scrollbar>().value = 1;
            }
            // スクロールバーを左にする
            if (scrollbarDirection == "LeftToRight")
            {
                gameObject.GetComponent<Scrollbar>().value = 0;
            }
            // 問題変化済み
            holdQuestionNumber = manager.CurrentQuestionIndex;
        }
    }
    private void OnDestroy()
    {
        manager = null;
        scrollbarDirection = null;
    }
}
