/*
 * Every frame, disables the ScrollWheel component on the same GameObject while Manager's
 * ModalWindowFlag is set, and re-enables it otherwise.
 */
using UnityEngine;

public class ScrollWheelMonitor : MonoBehaviour
{
    // manager
    Manager manager;

    void Awake()
    {
        manager = FindObjectOfType<Manager>();
    }

    void Update()
    {
        // モーダルが立ち上がっていたら、スクロールさせない
        if (manager.ModalWindowFlag)
        {
            this.gameObject.GetComponent<ScrollWheel>().enabled = false;
        }
        else
        {
            this.gameObject.GetComponent<ScrollWheel>().enabled = true;
        }
    }

    void OnDestroy()
    {
        manager = null;
    }
}
