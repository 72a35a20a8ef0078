/*
 * Downloads an image from the API server into the Image on the same object. A static counter
 * shared by all loaders tracks requests in flight. The loader destroys the sprite and texture from
 * its previous load, and does the same when it is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
using System.Collections;

public class MapMasterImageLoader : MonoBehaviour
{
    /// <summary>
    /// Shared by every loader: it is raised before each request and lowered when the request
    /// completes, so zero means no download is in flight.
    /// </summary>
    public static int Pending { get; private set; } = 0;

    /// <summary>
    /// Set only after a load finishes, so Release never destroys a sprite that was assigned before
    /// this loader's first load.
    /// </summary>
    private bool loadedFlag = false;

    public IEnumerator Load(string path, UnityAction onSuccess = null)
    {
        // The first character of path is dropped before it is appended, so "/img/a.png" becomes
        // "img/a.png".
        var url = Jaltalia.Api.api_server + path.Substring(1, path.Length - 1);
        ++Pending;
        using (UnityWebRequest uwr = UnityWebRequest.Get(url))
        {
			uwr.SetRequestHeader("Cache-Control", "no-cache, no-store, must-revalidate");
			uwr.SetRequestHeader("Pragma", "no-cache");
			uwr.SetRequestHeader("Expires", "0");

            yield return uwr.SendWebRequest();
            --Pending;
            // Runs before the new sprite is assigned, so it frees the sprite from this loader's
            // previous load.
            Release();
            loadedFlag = true;
            var tex = Jaltalia.ImageReader.ConvertBytesToSprite(uwr.downloadHandler.data);
            var imageComponent = this.GetComponent<Image>();
            imageComponent.sprite = tex;
            imageComponent.preserveAspect = true;
            imageComponent.gameObject.SetActive(true);
            onSuccess?.Invoke();
        }
    }

    private void OnDestroy()
    {
        Release();
    }

    private void Release()
    {
        Sprite sprite = this.GetComponent<Image>().sprite;
        if (sprite != null && loadedFlag)
        {
            Destroy(sprite.texture);
            Destroy(sprite);
            sprite = null;
        }
    }
}
