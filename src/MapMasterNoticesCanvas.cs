/*
 * Shows notice popups for media unlocked since the last recorded solved count.
 * InstantiateAndInitialize creates the canvas hidden at sorting order -1. Initialize compares the
 * solved count with the one stored in PlayerPrefs; if it changed, it stores the new count and
 * requests the media list for the solved map numbers. The response fills Popup0, Popup1 and so on
 * with text and with either a copy of the grade object or a downloaded image, raising the canvas
 * to 101. Closing the last open popup hides the canvas again.
 */
using Jaltalia;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MapMasterNoticesCanvas : MonoBehaviour
{
    [SerializeField] private Canvas canvas;
    [SerializeField] private Transform noticesTransform;

    private const string LastSolvedCountKey = "map-master-last-solved-count";
    /// <summary>
    /// Kept in PlayerPrefs between sessions; it reads as 0 when the key has never been set.
    /// </summary>
    private int LastSolvedCount
    {
        get
        {
            return PlayerPrefs.GetInt(LastSolvedCountKey);
        }
        set
        {
            PlayerPrefs.SetInt(LastSolvedCountKey, value);
        }
    }
    /// <summary>
    /// Names of the popups currently open; when the set empties, the canvas goes back to sorting
    /// order -1.
    /// </summary>
    private HashSet<string> displayedNotices = new HashSet<string>();
    private GameObject gradeGameObject;

    public static Canvas InstantiateAndInitialize(List<int> solvedNumbers, int lastSolvedNumber, GameObject gradeGameObject)
    {
        Canvas canvas = Instantiate(Resources.Load<Canvas>("Prefabs/MapMaster/MapMasterNoticesCanvas"));
        canvas.worldCamera = Camera.main;
        canvas.sortingOrder = -1;
        canvas.GetComponent<MapMasterNoticesCanvas>().Initialize(solvedNumbers, lastSolvedNumber, gradeGameObject);
        return canvas;
    }

    /// <summary>
    /// Monster type and subtype pairs whose image is shown without MapMasterAnimation.
    /// </summary>
    static readonly HashSet<(string, string)> MonstersWithoutAnimation = new HashSet<(string, string)>
    {
        ("wolf", "2"),
        ("wolf", "3"),
        ("knight", "3"),
        ("map_dinosaur", "A2"),
    };
    static readonly Dictionary<string, string> MonsterName = new Dictionary<string, string>()
    {
        { "wolf", "オオカミ" },
        { "tiger", "トラ" },
        { "stone", "ストーン" },
        { "golem", "ゴーレム" },
        { "Octopus", "タコ" },
        { "shark", "サメ" },
        { "knight", "ナイト" },
        { "bat", "コウモリ" },
        { "Yeti", "イエティ" },
        { "map_dinosaur", "マップザウルス" },
    };
    const string MonsterTextSuffix = "<ruby=もんだい>問題</ruby>を<ruby=と>解</ruby>き<ruby=すす>進</ruby>めよう！";
    const string MonsterAppearenceText = "！！\u3000{0}が<ruby=あらわ>現</ruby>れました！{1}";
    const string MonsterDisappearanceText = "！\u3000{0}はいなくなりました…。{1}";
    const string MonsterSmileText = "！\u3000{0}は<ruby=えがお>笑顔</ruby>になりました。{1}";
    const string GolemSmileText = "！\u3000{0}は<ruby=みち>道</ruby>をゆずってくれました。{1}";
    const string GoalText = "ゴールしました。おめでとう！！";
    const string ItemText = "アイテム「{0}」をゲットしました！";
    static readonly Dictionary<string, string> ItemName = new Dictionary<string, string>()
    {
        { "compass", "<ruby=ほうい>方位</ruby>" },
        { "scale", "<ruby=しゅくしゃく>縮尺</ruby>" },
        { "shoes", "<ruby=たか>高</ruby>さ" },
        { "symbol", "<ruby=きごう>記号</ruby>" },
    };
    const float GradeScale = 1.3f;

    /// <summary>
    /// Popups are looked up by index, so the prefab needs a child Popup{index} for every entry in
    /// the response.
    /// </summary>
    private Transform InitializeOnePopup(int index, string rubyText)
    {
        var name = string.Format("Popup{0}", index);
        var popupTransform = noticesTransform.Find(name);

        var closeButton = popupTransform.Find("CloseButton").GetComponent<Button>();
        var text = popupTransform.Find("Text").GetComponent<RubyTextMeshProUGUI>();
        text.UnditedText = rubyText;
        closeButton.onClick.AddListener(() =>
        {
            popupTransform.gameObject.SetActive(false);
            displayedNotices.Remove(name);
            if (displayedNotices.Count == 0)
            {
                canvas.sortingOrder = -1;
            }
        });
        displayedNotices.Add(name);
        popupTransform.gameObject.SetActive(true);
        return popupTransform.Find("Image");
    }

    private void DownloadAndPlaceImage(Transform imageTransform, string path, bool animationFlag)
    {
        var imageLoader = imageTransform.GetComponent<MapMasterImageLoader>();
        if (animationFlag)
        {
            imageLoader.GetComponent<MapMasterAnimation>().Animate();
        }
        StartCoroutine(imageLoader.Load(path));
    }

    private void Initialize(List<int> solvedNumbers, int lastSolvedNumber, GameObject gradeGameObject)
    {
        // When the count has not changed since the last run, no request is made. A first run with
        // nothing solved also stops here, because the stored count defaults to 0.
        if (solvedNumbers.Count == LastSolvedCount)
        {
            return;
        }
        this.gradeGameObject = gradeGameObject;
        // The count is stored before the request is sent, so a later call with the same count is
        // skipped whatever the response was.
        LastSolvedCount = solvedNumbers.Count;
        var query = new string[solvedNumbers.Count];
        var api = new Api(false);
        var accessToken = new AccessToken();
        accessToken.load();
        for (int i = 0; i < solvedNumbers.Count; ++i)
        {
            var number = solvedNumbers[i];
            // The most recently solved number is sent as current_map_number and the others as
            // map_numbers. For [3,5] with last 5 this gives "?map_numbers=3" and
            // "&current_map_number=5".
            var queryString = (i == 0 ? "?" : "&") + (number == lastSolvedNumber ? "current_map_number=" : "map_numbers=") + number;
            query[i] = queryString;
        }

        api.CallGet(ApiCode.MAP_MASTER_MEDIA_POPUP, "GET", query, MediaPopupOnSuccess, null, accessToken);
    }

    private void MediaPopupOnSuccess(JsonNode node, string responseText)
    {
        int index = 0;
        foreach (JsonNode info in node)
        {
            // Set inside the loop, so an empty response leaves the canvas hidden at -1.
            canvas.sortingOrder = 101;
            var superType = info["super_type"].GetString();
            var type = info["type"].GetString();
            var subtype = info["sub_type"].GetString();
            var url = info["media"]["url"].GetString();
            // Only monsters animate, except the pairs listed in MonstersWithoutAnimation.
            var animationFlag = superType == "monster" && !MonstersWithoutAnimation.Contains((type, subtype));
            var popupText = GetPopupText(superType, type, subtype);
            var imageTransform = InitializeOnePopup(index++, popupText);
            if (superType == "rank")
            {
                // Rank notices show a copy of the passed grade object at anchored position zero,
                // scaled by 1.3, and do not use the media URL.
                var grade = Instantiate(gradeGameObject, imageTransform).GetComponent<RectTransform>();
                grade.anchoredPosition = new Vector2(0, 0);
                grade.localScale = new Vector3(GradeScale, GradeScale, 1f);
            }
            else
            {
                DownloadAndPlaceImage(imageTransform, url, animationFlag);
            }
        }
    }

    /// <summary>
    /// Unknown super types give empty text. Item types must be keys of ItemName and monster types
    /// keys of MonsterName.
    /// </summary>
    private string GetPopupText(string superType, string type, string subtype)
    {
        var text = "";
        if (superType == "rank")
        {
            text = "<ruby=だんい>段位</ruby>が<ruby=ひと>一</ruby>つ<ruby=あ>上</ruby>がりました。";
        }
        else if (superType == "story")
        {
            text = "「お<ruby=はなし>話</ruby>」が<ruby=ついか>追加</ruby>されました。";
        }
        else if (superType == "certification")
        {
            text = "<ruby=ちず>地図</ruby>マスター<ruby=にんていしょう>認定証</ruby>が<ruby=ついか>追加</ruby>されました。";
        }
        else if (superType == "monster")
        {
            text = GetMonsterPopupText(type, subtype);
        }
        else if (superType == "item")
        {
            text = string.Format(ItemText, ItemName[type]);
        }
        return text;
    }

    private string GetMonsterPopupText(string type, string subtype)
    {
        // Wolf subtype 2 gives the goal text rather than a monster line.
        if (type == "wolf" && subtype == "2")
        {
            return GoalText;
        }

        var format = "{0} {1}";
        // The last character of subtype picks the line: 1 is an appearance, 2 a smile (golem steps
        // aside, and map_dinosaur A2 leaves instead), 3 a departure. Any other ending gives just
        // the name and the suffix. For example, ("tiger","1") yields the appearance line with トラ
        // followed by the suffix.
        var last = subtype.Last();
        if (last == '1')
        {
            format = MonsterAppearenceText;
        }
        else if (last == '2')
        {
            if (type == "golem")
            {
                format = GolemSmileText;
            }
            else if (type == "map_dinosaur" && subtype == "A2")
            {
                format = MonsterDisappearanceText;
            }
            else
            {
                format = MonsterSmileText;
            }
        }
        else if (last == '3')
        {
            format = MonsterDisappearanceText;
        }
        return string.Format(format, MonsterName[type], MonsterTextSuffix);
    }

    private void OnDestroy()
    {
        canvas = null;
        noticesTransform = null;
        gradeGameObject = null;
        displayedNotices = null;
    }
}
