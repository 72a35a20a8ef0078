/*
 * Closes a modal by hiding every direct child of this object's root transform and then clearing
 * the manager's modal flag. For question types "G" and "GC", a child named DragDropScreen also has
 * its footer moved back in depth as it is hidden.
 */
using UnityEngine;

public class CloseButton : MonoBehaviour
{
    private Manager manager;

    private void Awake()
    {
        manager = FindObjectOfType<Manager>();
    }

    public void OnClick()
    {
        GameObject topTransformObject = this.transform.root.gameObject;

        for (int i = 0; i < topTransformObject.transform.childCount; i++)
        {
            Transform child = topTransformObject.transform.GetChild(i);

            child.gameObject.SetActive(false);

            if (manager.QuestionType == "G" || manager.QuestionType == "GC")
            {
                if (child.name == "DragDropScreen")
                {
                    ResetDNDImageModal(child.gameObject);               // これがないとドロップ用背景画像が必ず前面に表示されるため、OnClick をdisableにしてからResetDNDImageModal() メソッドを使用して1679->1000
                }
            }
        }
        // The flag is cleared after the loop, so it is reset even when the root has no children.
        manager.ModalWindowFlag = false;
    }

    private void ResetDNDImageModal(GameObject obj)
    {
        GameObject DragDropFooterObject = obj.transform.Find("Footer/DragDropFooter").gameObject;
        Vector3 tempVec = DragDropFooterObject.transform.position;
        // Only z changes: the footer keeps its world x and y and gets a fixed depth of 89.9.
        tempVec.z = 89.9f;
        DragDropFooterObject.transform.position = tempVec;
    }

    private void OnDestroy()
    {
        manager = null;
    }
}
