/*
 * Tests a password string for one character class each, returning true when at least one character
 * of that class is present. The classes are ASCII digits, lowercase ASCII letters, uppercase ASCII
 * letters, and the four symbols '.', '-', '_' and '@'. The checks are independent, so callers
 * combine them as needed. An empty string gives false for every check, and a null string throws on
 * the first Contains call.
 */
using UnityEngine;

public class PasswordCheck : MonoBehaviour
{
    // 記号なしの半角数字
    public bool HalfNumberContainsCheck(string str)
    {
        bool InputWordDataResult = false;
        // Only the ten ASCII digits are listed, so full-width digit characters do not count.
        string[] num = new string[10] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

        // 数値が含まれるか
        if (str.Contains(num[0]) || str.Contains(num[1]) || str.Contains(num[2]) || str.Contains(num[3]) || str.Contains(num[4]) || str.Contains(num[5]) ||
            str.Contains(num[6]) || str.Contains(num[7]) || str.Contains(num[8]) || str.Contains(num[9]))
        {
            InputWordDataResult = true;
        }

        return InputWordDataResult;
    }

    // 半角小文字アルファベット
    public bool HalfSmallEngContainsCheck(string str)
    {
        bool InputWordDataResult = false;
        // The entries cover a through z. Contains compares ordinally, so uppercase letters never
        // match here.
        string[] eng = new string[27] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n","o", "p", "q", "r", "k", "s", 
                                        "t", "u", "v", "w", "x", "y", "z" };

        // The || chain stops at the first hit. "ABC1x" is true because of "x", and "ABC1" is
        // false.
        if (str.Contains(eng[0]) || str.Contains(eng[1]) || str.Contains(eng[2]) || str.Contains(eng[3]) || str.Contains(eng[4]) || str.Contains(eng[5]) ||
            str.Contains(eng[6]) || str.Contains(eng[7]) || str.Contains(eng[8]) || str.Contains(eng[9]) || str.Contains(eng[10]) || str.Contains(eng[11]) ||
            str.Contains(eng[12]) || str.Contains(eng[13]) || str.Contains(eng[14]) || str.Contains(eng[15]) || str.Contains(eng[16]) || str.Contains(eng[17]) ||
            str.Contains(eng[18]) || str.Contains(eng[19]) || str.Contains(eng[20]) || str.Contains(eng[21]) || str.Contains(eng[22]) || str.Contains(eng[23]) ||
            str.Contains(eng[24]) || str.Contains(eng[25]) || str.Contains(eng[26]))
        {
            InputWordDataResult = true;
        }

        return InputWordDataResult;
    }

    // 半角大文字アルファベット
    public bool HalfLargeEngContainsCheck(string str)
    {
        bool InputWordDataResult = false;
        string[] eng = new string[26] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", 
                                        "U", "V", "W", "X", "Y", "Z" };

        // "abc" is false and "aBc" is true. Full-width letters do not match.
        if (str.Contains(eng[0]) || str.Contains(eng[1]) || str.Contains(eng[2]) || str.Contains(eng[3]) || str.Contains(eng[4]) || str.Contains(eng[5]) ||
            str.Contains(eng[6]) || str.Contains(eng[7]) || str.Contains(eng[8]) || str.Contains(eng[9]) || str.Contains(eng[10]) || str.Contains(eng[11]) ||
            str.Contains(eng[12]) || str.Contains(eng[13]) || str.Contains(eng[14]) || str.Contains(eng[15]) || str.Contains(eng[16]) || str.Contains(eng[17]) ||
            str.Contains(eng[18]) || str.Contains(eng[19]) || str.Contains(eng[20]) || str.Contains(eng[21]) || str.Contains(eng[22]) || str.Contains(eng[23]) ||
            str.Contains(eng[24]) || str.Contains(eng[25]))
        {
            InputWordDataResult = true;
        }

        return InputWordDataResult;
    }

    // 半角記号（特定の想定範囲比）
    public bool SpecificSymbolContainsCheck(string str)
    {
        bool StandardSymbolResult = true;
        bool InputWordDataResult = false;

        // If none of the four symbols appears, both flags stay false. The second block tests the
        // same symbols again, so the result is true exactly when at least one occurs. "a.b" gives
        // true, while "a!b" gives false because other symbols are not counted.
        if (str.Contains(".") == false && str.Contains("-") == false && str.Contains("_") == false && str.Contains("@") == false)
        {
            StandardSymbolResult = false;
            InputWordDataResult = false;
        }
        
        if(StandardSymbolResult == true)
        {
            if (str.Contains(".") == true || str.Contains("-") == true || str.Contains("_") == true || str.Contains("@") == true)
            {
                InputWordDataResult = true;
            }
        }

        return InputWordDataResult;
    }
}
