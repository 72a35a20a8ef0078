/*
 * Chooses one of five image slots from an item type and number, then starts a download into that
 * slot. The gold slot, when it is assigned, takes precedence for shoes number 5. A symbol on the
 * object named "CharacterPanel" also turns on its shield child.
 */
using UnityEngine;

public class MapMasterCharacterOrItemPanel : MonoBehaviour
{
    [SerializeField] private MapMasterImageLoader compassDisplayImage;
    [SerializeField] private MapMasterImageLoader scaleDisplayImage;
    [SerializeField] private MapMasterImageLoader shoesDisplayImage;
    [SerializeField] private MapMasterImageLoader symbolDisplayImage;
    [SerializeField] private MapMasterImageLoader goldDisplayImage;

    public void DownloadAndPlaceImage(string type, int number, string path)
    {
        // A null or empty path returns before any slot is chosen, so nothing is loaded or shown.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        MapMasterImageLoader imageLoader = null;
        if (goldDisplayImage != null && type == "shoes" && number == 5)
        {
            imageLoader = goldDisplayImage;
        }
        else if (type == "compass")
        {
            imageLoader = compassDisplayImage;
        }
        else if (type == "scale")
        {
            imageLoader = scaleDisplayImage;
        }
        else if (type == "shoes")
        {
            imageLoader = shoesDisplayImage;
        }
        else if (type == "symbol")
        {
            imageLoader = symbolDisplayImage;
            // Only the panel named "CharacterPanel" looks up CharacterImage/Shield; other panels
            // skip the lookup.
            if (this.name == "CharacterPanel")
            {
                transform.Find("CharacterImage/Shield").gameObject.SetActive(true);
            }
        }

        // The coroutine runs on this panel, so it stops if this panel's object is deactivated or
        // destroyed.
        StartCoroutine(imageLoader.Load(path));
    }

    private void OnDestroy()
    {
        compassDisplayImage = null;
        scaleDisplayImage = null;
        shoesDisplayImage = null;
        symbolDisplayImage = null;
        goldDisplayImage = null;
    }
}
