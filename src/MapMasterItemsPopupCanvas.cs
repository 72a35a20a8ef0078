/*
 * Builds a list of numbered symbol entries and fills item slots with downloaded images. Each item
 * type and number is mapped to a child path under PopupPanel, and the slot's label is swapped for
 * its image.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class MapMasterItemsPopupCanvas : MonoBehaviour
{
    private List<Transform> symbols = new List<Transform>();
    /// <summary>
    /// Numbers that get no symbol entry; Start creates entries for the other 95 numbers from 1 to
    /// 100.
    /// </summary>
    private List<int> NoSymbolNumbers = new List<int>() { 7, 12, 16, 32, 52 };

    private void Start()
    {
        var itemOnListPrefab = Resources.Load<Transform>("Prefabs/MapMaster/ItemOnList");
        var symbolParent = transform.Find("PopupPanel/Symbols");
        for (int i = 1; i <= 100; ++i)
        {
            if (!NoSymbolNumbers.Contains(i))
            {
                var symbol = Instantiate(itemOnListPrefab, symbolParent);
                symbol.name = string.Format("Symbol{0}", i);
                // Each entry starts with a ruby-annotated question-number label, which is hidden
                // once the entry's image is placed.
                symbol.Find("Text (RubyTMP)").GetComponent<RubyTextMeshProUGUI>().UnditedText = string.Format("<ruby=だい>第</ruby>{0}<ruby=もん>問</ruby>", i);
                symbols.Add(symbol);
            }
        }
    }

    public void DownloadAndPlaceImage(string type, int number, string url)
    {
        // Compass numbers 4 and up drop by two. Other compass, scale and shoes numbers above 1
        // drop by one. So compass 1, 2, 3, 4 and 5 map to slots 1, 1, 2, 2 and 3, and shoes 3 maps
        // to Shoes2. Symbol numbers are used unchanged.
        if (type == "compass" && 4 <= number)
        {
            number -= 2;
        }
        else if (type == "compass" || type == "scale" || type == "shoes")
        {
            if (1 < number)
            {
                --number;
            }
        }

        var path = "PopupPanel/";
        if (type == "compass")
        {
            path += string.Format("Compasses/Compass{0}", number);
        }
        else if (type == "scale")
        {
            path += string.Format("Scales/Scale{0}", number);
        }
        else if (type == "shoes")
        {
            path += string.Format("Shoes/Shoes{0}", number);
        }
        else if (type == "symbol")
        {
            path += string.Format("Symbols/Symbol{0}", number);
        }
        else
        {
            // Types other than the four return without loading anything.
            return;
        }

        var itemOnList = transform.Find(path);
        itemOnList.Find("Text (RubyTMP)").gameObject.SetActive(false);
        var imageLoader = itemOnList.Find("Image").GetComponent<MapMasterImageLoader>();
        imageLoader.gameObject.SetActive(true);
        StartCoroutine(imageLoader.Load(url));
    }

    private void OnDestroy()
    {
        symbols = null;
        NoSymbolNumbers = null;
    }
}
