/*
 * Loads the stored user once at start and shows the school and user name in the two child
 * TextMeshPro labels, using an empty string when either value is null.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HeaderUserInfo : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {

        Jaltalia.User currentUser = new Jaltalia.User();
        currentUser.load();
        TextMeshProUGUI SchoolName = gameObject.transform.Find("SchoolName")?.gameObject.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI UserName = gameObject.transform.Find("UserName")?.gameObject.GetComponent<TextMeshProUGUI>();
        SchoolName.text = currentUser.school ?? "";
        UserName.text = currentUser.name ?? "";
    }
}
