// The pop-ups' part of StudyScene: the Inspector's wiring of the explanation button and the footer images
// (Resources/prefabs.popups.json lists the pop-ups' components).
using System.Reflection;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void StudyScene_Popups()
        {
            // The footer's thumbnail prefab (FooterImage, with its thumbnail loader and the modal opener beside it) and its
            // strip; the modal's drag-panel name is the Inspector's empty string.
            var footer = Resources.Load<GameObject>("Prefabs/Study/FooterCanvas").transform.Find("Footer").GetComponent<Footer>();
            typeof(Footer).GetField("footerImagePrefab", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(footer, Resources.Load<GameObject>("Prefabs/Study/FooterImage").GetComponent<FooterImage>());
            Wire("FooterCanvas", "Footer", "Footer", "footerImagePanel", "Footer/FooterImagePanel");
            var strip = footer.transform.Find("FooterImagePanel").GetComponent<UnityEngine.UI.ScrollRect>();
            strip.content = (RectTransform)strip.transform.Find("Viewport/Content");
            Wire("FooterImage", "", "FooterImage", "thumbnail", "Thumbnail");
            Wire("FooterImage", "", "FooterImage", "thumbnailButton", "Thumbnail");
            Wire("FooterImage", "", "FooterImage", "expandButton", "ExpandButton");
            Wire("FooterImage", "", "FooterImage", "caption", "Caption");
            Wire("FooterImage", "", "FooterImage", "changeFooterImage", "");
        }
    }
}
