/*
 * Tracks whether a button is focused and shows it by tinting the Image on the same GameObject
 * light grey, or back to white when unfocused.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{
    public class ButtonState : MonoBehaviour
    {
        public bool isFocus;

        public void focus()
        {
            this.isFocus = true;
            this.gameObject.GetComponent<Image>().color = new Color(0.8f, 0.8f, 0.8f);
        }

        public void unfocus()
        {
            this.isFocus = false;
            this.gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        }
    }
}
