/*
 * Watches an InputField for text that shows up doubled and collapses the repeated half. On a left
 * mouse press, if the text differs from the previous frame, it compares it with the snapshot taken
 * at the end of the last Update: S (text), Tpos (length) and pos (selection anchor). If the whole
 * text, or the span added since that snapshot, has even length and matching halves, one half is
 * dropped. LateUpdate forces a label redraw while the field is focused.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
[RequireComponent(typeof(InputField))]
public class InputfieldZenkakuBSFix : MonoBehaviour
{
    InputField T1;
    string S = "";
    int pos;//現在の文字単位のカーソル位置
    int Tpos;//直前の入力の文字列の長さ（2バイト）
    void Start()
    {
        T1 = this.gameObject.GetComponent<InputField>();
    }
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if(T1.text != "" && S != T1.text)
            {
                if(S == "")
                {
                    if(T1.text.Length > 1)
                    {
                        // Empty-snapshot case: for example "abab" becomes "ab", while "aba" and
                        // "abcd" stay as they are.
                        if (T1.text.Length % 2 == 0)
                        {
                            int A = T1.text.Length;
                            if (T1.text.Substring(0, A / 2) == T1.text.Substring(A / 2, A / 2))
                            {
                                T1.text =  T1.text.Substring(0, A / 2);
                            }
                        }
                    }
                }
                else if(T1.text.Length - Tpos > 1)
                {
                    //変換文字列内の文字数
                    //現在のカーソル位置と、直前のカーソル位置の差
                    if(Tpos + ((pos - Tpos) * 2) == T1.text.Length)
                    {
                        // Taken when the length equals Tpos plus twice (pos - Tpos); only the part
                        // after the old length is then tested and halved.
                        string a = T1.text.Substring(Tpos);
                        if (a.Length > 1)
                        {
                            if (a.Length % 2 == 0)
                            {
                                int A = a.Length;
                                if(a.Substring(0, A / 2) == a.Substring(A / 2, A / 2))
                                {
                                    T1.text = T1.text.Substring(0, Tpos) + a.Substring(0, A / 2);
                                }
                            }
                        }
                    }
                    else
                    {
                        //直前までの入力値の文字数
                        int amari = (T1.text.Length - (Tpos + ((pos - Tpos) * 2))) / 2;
                        int Spos = Tpos - amari;//変換前入力文字列の開始位置
                        // The last amari characters are kept untouched; the span from Spos up to
                        // them is tested for matching halves, and the tail is reattached after it.
                        string k = T1.text.Remove(T1.text.Length - amari).Substring(Spos);
                        if (k.Length > 1)
                        {
                            if (k.Length % 2 == 0)
                            {
                                int A = k.Length;
                                if (k.Substring(0, A / 2) == k.Substring(A / 2, A / 2))
                                {
                                    T1.text = T1.text.Substring(0, Spos) + k.Substring(0, A / 2) + T1.text.Substring(T1.text.Length - amari, amari);
                                }
                            }
                        }
                    }
                }
            }
        }
        // The snapshot is refreshed every frame, clicked or not, so each check compares against
        // the frame just before.
        S = T1.text;
        Tpos = T1.text.Length;
        pos = T1.selectionAnchorPosition;
    }
    void LateUpdate()
    {
        if (this.GetComponent<InputField>().isFocused)
        {
            T1.ForceLabelUpdate();
        }
    }
}
