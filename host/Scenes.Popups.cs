// The pop-ups' part of StudyScene: the Inspector's wiring of the footer strip and its images, the audio player's
// controls, the figure window's mode toggles and the tutorial list (Resources/prefabs.popups.json lists the pop-ups'
// components and their buttons' calls).
using System.Reflection;
using Jaltalia;
using UnityEngine;
using UnityEngine.UI;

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
            Wire("FooterCanvas", "Footer", "Footer", "footerImagePanelRectTransform", "Footer/FooterImagePanel");
            Wire("FooterCanvas", "Footer", "Footer", "horizontalLayoutGroup", "Footer/FooterImagePanel/Viewport/Content");
            Wire("FooterCanvas", "Footer", "Footer", "prevImageButton", "Footer/PrevImageButton");
            Wire("FooterCanvas", "Footer", "Footer", "nextImageButton", "Footer/NextImageButton");
            var strip = footer.transform.Find("FooterImagePanel").GetComponent<UnityEngine.UI.ScrollRect>();
            strip.content = (RectTransform)strip.transform.Find("Viewport/Content");
            Wire("FooterImage", "", "FooterImage", "thumbnail", "Thumbnail");
            Wire("FooterImage", "", "FooterImage", "thumbnailButton", "Thumbnail");
            Wire("FooterImage", "", "FooterImage", "expandButton", "ExpandButton");
            Wire("FooterImage", "", "FooterImage", "caption", "Caption");
            Wire("FooterImage", "", "FooterImage", "changeFooterImage", "");

            // The audio player's controls, under its panel (the buttons dimmed until the sound has loaded).
            foreach (var (field, path) in new[] { ("panel", "Panel"), ("seekBar", "Panel/SeekBar"), ("playButton", "Panel/PlayButton"),
                ("pauseButton", "Panel/PauseButton"), ("replayButton", "Panel/ReplayButton"), ("audioTimeDisplay", "Panel/AudioTimeDisplay"), ("circleWait", "CircleWait") })
                Wire("AudioPanel", "AudioPlayer", "AudioPlayer", field, "AudioPlayer/" + path);

            // The figure window's 拡大モード / 描画モード toggles: one group on their header.
            var header = Resources.Load<GameObject>("Prefabs/Study/SkillImageScaleHeaderCanvas").transform.Find("HeaderBg");
            foreach (var mode in new[] { "ScaleToggle", "DrawToggle" }) header.Find(mode).GetComponent<Toggle>().group = header.GetComponent<ToggleGroup>();

            // The tutorial list that the header's TutorialButton opens, and the slides' panel its items open.
            Wire("TutorialCanvas", "TutorialListPanel", "TutorialList", "scrollView", "TutorialListPanel/Scroll View");
            Wire("TutorialCanvas", "TutorialListPanel", "TutorialList", "gridLeft", "TutorialListPanel/Scroll View/Viewport/Content/GridLeft");
            Wire("TutorialCanvas", "TutorialListPanel", "TutorialList", "gridRight", "TutorialListPanel/Scroll View/Viewport/Content/GridRight");
            Wire("TutorialCanvas", "TutorialListPanel", "TutorialList", "panelTutorial", "CanvasTutorial");
            var list = Resources.Load<GameObject>("Prefabs/Study/TutorialCanvas").transform.Find("TutorialListPanel").GetComponent<TutorialList>();
            list.categoryPrefab = Resources.Load<GameObject>("Prefabs/Tutorial/TutorialListCategory");
            list.itemPrefab = Resources.Load<GameObject>("Prefabs/Tutorial/TutorialListItem");
        }
    }
}
