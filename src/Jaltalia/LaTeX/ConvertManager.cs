/*
 * Shows one string in two text components: Start empties both displays and hooks the convert
 * button, and each click passes the input field's current text, unchanged, to Convert, which
 * writes it to the TextMeshPro display and the TEXDraw display. OnClick_Link only logs the URL it
 * gets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Jaltalia.LaTeX
{
    public class ConvertManager : MonoBehaviour
    {
        [SerializeField] private InputField m_InputField;
        [SerializeField] private Button m_ConvertButton;
        [SerializeField] private TEXDraw m_TEXDraw_Display;
        [SerializeField] private TMP_Text m_TMP_Display;

        void Start()
        {
            m_TEXDraw_Display.text = "";
            m_TMP_Display.text = "";

            m_ConvertButton.onClick.AddListener(() => { Convert(m_InputField.text); });
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Convert(string inputText)
        {
            m_TMP_Display.text = inputText;
            m_TEXDraw_Display.text = inputText;
        }

        public void OnClick_Link(string url)
        {
            Debug.Log("click " + url);
        }
    }
}
