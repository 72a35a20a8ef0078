/*
 * Sets a TMP input field's interactability and background colour based on whether it may be
 * written, whether it already holds text, or whether it is a teacher form. Each public method
 * first makes sure the shared ColorCodeConverter exists, then works on the TMP_InputField and
 * Image of the same GameObject. SetWritten also records that the field has been edited.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Jaltalia;

public class FormSetting : MonoBehaviour
{

    /// <summary>
    /// Form category set in the inspector; InitTeacherForm overwrites it with Teacher.
    /// </summary>
    [SerializeField]
    private FormType type;

    public FormType Type
    {
        get
        {
            return type;
        }

        set
        {
            this.type = value;
        }
    }

    public enum FormType
    {
        Outlook = 0,
        ContentOutlook = 1,
        ContentReview = 2,
        Review = 3,
        Teacher = 4
    }

    /// <summary>
    /// Set to true by SetWritten when text is present; nothing in this class sets it back to false.
    /// </summary>
    private bool isEdited;

    public bool IsEdited
    {
        get
        {
            return isEdited;
        }

        set
        {
            this.isEdited = value;
        }
    }

    public void Init(bool isWritable)
    {
        GetColorCodeConverter();

        this.gameObject.GetComponent<TMP_InputField>().interactable = isWritable;

        Image image = gameObject.GetComponent<Image>();
        if (!isWritable)
        {
            // Read-only fields and fields that already contain text both get the same pale
            // background; a writable empty field keeps its current colour.
            image.color = c.GetColor("#F5F6FA");
        }

        if (this.gameObject.GetComponent<TMP_InputField>().text != null
            && this.gameObject.GetComponent<TMP_InputField>().text != "")
        {
            image.color = c.GetColor("#F5F6FA");
        }
    }

    public void InitTeacherForm()
    {
        GetColorCodeConverter();

        this.gameObject.GetComponent<TMP_InputField>().interactable = false;

        Image image = gameObject.GetComponent<Image>();

        if (c != null)
        {
            image.color = c.GetColor("#D8EFE5");
        }
        type = FormType.Teacher;
    }

    public void SetWritten()
    {
        GetColorCodeConverter();

        if (this.gameObject.GetComponent<TMP_InputField>().text != null
            && this.gameObject.GetComponent<TMP_InputField>().text != "")
        {
            this.gameObject.GetComponent<Image>().color = c.GetColor("#F5F6FA");
            IsEdited = true;
        }
    }

    /// <summary>
    /// カラーコードコンバーターを用意する
    /// </summary>
    private void GetColorCodeConverter()
    {
        // The converter is created on first use and reused by later calls.
        if (c == null)
        {
            c = new ColorCodeConverter();
        }
    }

    private ColorCodeConverter c;

    private void OnDestroy()
    {
        c = null;
    }
}
