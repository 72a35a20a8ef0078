/*
 * Turns color-code strings into Unity Colors with ColorUtility.TryParseHtmlString and sets alpha
 * by use. Plain colors keep the parsed alpha, mesh colors get 0.5, and user-drawn lines get 0.5 or
 * 1.0 depending on the Manager's question type. Every method falls back to opaque white when the
 * string does not parse.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{

public class ColorCodeConverter : MonoBehaviour {
        //カラーコードからUnityEngineのColorに変換する
        public Color GetColor (string colorCode) {
            Color color;

            if(ColorUtility.TryParseHtmlString (colorCode, out color)){
                return color;
            }
            else{
                return new Color32 (255, 255, 255, 255);
            }
        }

        //マッシュの色はカラーコードにα=50%の色を返す
        public Color GetMeshColor (string colorCode) {
            Color color;

            if(ColorUtility.TryParseHtmlString (colorCode, out color)){
                color.a = 0.5f;
                return color;
            }
            else{
                return new Color32 (255, 255, 255, 255);
            }
        }

        //ユーザー描画の場合、通常はα=50%の色を返す
        //特定モードはα=100%の色を返す
        public Color GetUserDrawLineColor (string colorCode, bool isOpacity=false) {
            Color color;

            // Looked up on every call, because the question type decides below whether alpha is
            // replaced.
            Manager manager = FindObjectOfType<Manager>();

            if(ColorUtility.TryParseHtmlString (colorCode, out color)){
                // Only these five types replace alpha. Any other type returns the alpha the code
                // itself carried, which is 1 for a six-digit code.
                switch(manager.QuestionType){
                    case "F":
                    case "E":
                    case "H":
                    case "EC":
                    case "FC":
                    if(isOpacity) {
                        color.a = 1.0f;
                    }
                    else {
                        color.a = 0.5f;
                    }
                    break;
                    default:
                    break;
                }
                return color;
            }
            else{
                return new Color32 (255, 255, 255, 255);
            }
        }
    }
}
