/*
 * Builds the group and license tables on one settings screen from JSON files saved under the
 * persistent data path, and drives the shared confirmation modal for both tables. Start looks up
 * the controller and the two registration scripts, fills both tables, then places the license
 * table below the groups. The fill methods must run first because the layout step reads the row
 * heights and child counts they leave behind. Each row is sized to its tallest text through
 * GetMaxHeight and AdjustLineHeight. Row buttons and the group-code flow open the modal, whose
 * enter button calls back into RegistGroup or RegistLicense, and those scripts later call
 * SetGroupList, SetLicenseList or EditDisplay again to refresh the screen.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GroupLicenseList : MonoBehaviour
{

    // グループリストのコンテナオブジェクト
    [SerializeField]
    GameObject scrollContent;

    // グループレコードの親オブジェクト
    [SerializeField]
    GameObject groupContent;

    // 教材レコードの親オブジェクト
    [SerializeField]
    GameObject licenseContent;

    // 教材テーブルのオブジェクト
    [SerializeField]
    GameObject licenseList;
 
    // "グループの登録がありません"テキスト
    [SerializeField]
    GameObject noGroupsText;

    // "教材の登録がありません"テキスト
    [SerializeField]
    GameObject noLicensesText;


    // alert modal
    [SerializeField]
    GameObject confirmModal;
    [SerializeField]
    GameObject modal;
    [SerializeField]
    Text modalTitle;
    [SerializeField]
    Text modalFirstText;
    /// <summary>
    /// item1 to item5 are the modal's five detail lines. Each caller overwrites the lines it uses
    /// and blanks the ones that must stay empty.
    /// </summary>
    [SerializeField]
    Text item1;
    [SerializeField]
    Text item2;
    [SerializeField]
    Text item3;
    [SerializeField]
    Text item4;
    [SerializeField]
    Text item5;
    [SerializeField]
    Text modalLastText;
    [SerializeField]
    Text modalEnterBtnTxt;
    [SerializeField]
    Button modalEnterBtn;
    [SerializeField]
    Button modalCloseButton;
    [SerializeField]
    Button groupInputButton;
    [SerializeField]
    Button licenseInputButton;

    //Scriptへのアクセス
    RegistGroup registGroup;
    RegistLicense registLicense;
    /// <summary>
    /// Shared controller that supplies record creation, child clearing, text lookup and modal
    /// closing. It also holds the AppliedGroups list that RegistGroup reads.
    /// </summary>
    GroupLicenseController c;

    /// <summary>
    /// Extra offset that EditDisplay adds on top of the summed group row heights when it places the
    /// license table.
    /// </summary>
    private const float ADD_HEIGHT = 36f;
    /// <summary>
    /// License row count, never below 1, set by ChangePositionAndHeight. Later EditDisplay calls
    /// from RegistGroup pass only the group count and reuse this value.
    /// </summary>
    private int licenseRecordNum;
    private const int DFAULT_LICENSE_TABLE_X_POS = 866;
    private const int DFAULT_LICENSE_TABLE_Y_POS = -550;
    private const int DEFAULT_SCROLL_HEIGHT = 800;
    /// <summary>
    /// When group rows plus license rows exceed this limit, EditDisplay grows the scroll content.
    /// At or below it, the content keeps its current size.
    /// </summary>
    private const int LIMIT_ALL_RECORD = 4;
    // 初期の所属しているグループのレコードの合計高さ
    // 教材の該当レコードTop座標に用いる
    public float totalGroupHeight = 0;
    /// <summary>
    /// Sum of license row heights from the last SetLicenseList pass that built rows. Like
    /// totalGroupHeight, it is left unchanged when the list is empty, because the method returns
    /// before summing.
    /// </summary>
    public float totalLicenseHeight = 0;

    /// <summary>
    /// The order matters. References must be found before the fill methods use them, and
    /// ChangePositionAndHeight reads the heights and child counts that the fills produce.
    /// </summary>
    void Start()
    {
        c = FindObjectOfType<GroupLicenseController>();
        registGroup = FindObjectOfType<RegistGroup>();
        registLicense = FindObjectOfType<RegistLicense>();
        SetGroupList();
        SetLicenseList();
        ChangePositionAndHeight();
    }

    /// <summary>
    /// 最大高さのテキスト想定し初期高さと比較し最大高さの取得
    /// </summary>
    /// <param name="record">各レコード</param>
    /// <param name="columnNames">レコードに属するカラムテキストのリスト</param>
    public float GetMaxHeight(GameObject record, List<TextMeshProUGUI> columnNames)
    {

        // Starts from the record's current height, so a row never shrinks below its prefab height.
        // For example, a record of 40 with texts preferring 20 and 58 gives 58; texts preferring
        // 20 and 30 give 40.
        var maxT = record.GetComponent<RectTransform>().sizeDelta.y;
        foreach (var v in columnNames)
        {
            // LayoutUtility.GetPreferredHeight returns the height the text needs at its current
            // width, so a long name that wraps yields a larger value.
            maxT = Mathf.Max(LayoutUtility.GetPreferredHeight(v.rectTransform), maxT);
        }
        return maxT;
    }

    /// <summary>
    /// 行の高さ調整
    /// </summary>
    /// <param name="record">各レコード</param>
    /// <param name="columnNames">レコードに属するカラムテキストのリスト</param>
    /// <param name="maxTextHeight">高さの最大値</param>
    public void AdjustLineHeight(GameObject record, List<TextMeshProUGUI> columnNames, float maxTextHeight)
    {
        // Sets each text and its parent cell to the shared height and moves the text's anchored y
        // to minus half that height, so all cells in the row line up. A height of 58 puts the text
        // at y -29.
        foreach (var v in columnNames)
        {
            var parent = v.transform.parent.gameObject;
            v.GetComponent<RectTransform>().sizeDelta = new Vector2(v.GetComponent<RectTransform>().sizeDelta.x, maxTextHeight);
            parent.GetComponent<RectTransform>().sizeDelta = new Vector2(parent.GetComponent<RectTransform>().sizeDelta.x, maxTextHeight);
            v.GetComponent<RectTransform>().anchoredPosition = new Vector2(v.GetComponent<RectTransform>().anchoredPosition.x, -(maxTextHeight / 2));
        }
        // The record itself is set last to the same height, so the row matches all of its cells.
        record.GetComponent<RectTransform>().sizeDelta = new Vector2(record.GetComponent<RectTransform>().sizeDelta.x, maxTextHeight);
    }

    public void SetGroupList()
    {
        c.DestoryChildGameObject(groupContent);

        // jsonデータから生成
        List<GroupListData> groups = new List<GroupListData>();
        // Reads every .json file under Groups, subfolders included. Directory.GetFiles throws if
        // the folder does not exist, and each file must deserialize into GroupListData.
        foreach (string file in Directory.GetFiles(Application.persistentDataPath + "/" + "Groups" + "/", "*.json", SearchOption.AllDirectories))
        {
            GroupListData group = JsonUtility.FromJson<GroupListData>(File.ReadAllText(file));
            groups.Add(group);
        }

        // グループリスト横の「+」ボタン押下からの入力処理
        groupInputButton.onClick.RemoveAllListeners();
        groupInputButton.onClick.AddListener(() =>
        {
            registGroup.PressRegistConfirmGroupButton();
        });

        // すでに申請済、または所属済のグループコードのリスト作成
        c.AppliedGroups = new List<string> { };

        // On an empty list the method returns before summing heights, so totalGroupHeight keeps
        // its previous value.
        if (groups.Count == 0)
        {
            noGroupsText.SetActive(true);
            return;
        }
        else
        {
            noGroupsText.SetActive(false);
        }

        // Sorts rows by group name with string.CompareTo, which is culture-sensitive. List.Sort is
        // not stable, so equal names may appear in any order.
        groups.Sort((a, b) => a.name.CompareTo(b.name));
        Color applyTextColor = new Color(0.2f, 0.2f, 0.2f, 0.5f);

        // j is a 1-based index passed to c.CreateGameObject for each record.
        int j = 1;
        float add_height = 0;
        foreach (GroupListData group in groups)
        {
            var columnNames = new List<TextMeshProUGUI>();
            GameObject record = c.CreateGameObject(groupContent.transform, "GroupRecord", j);

            TextMeshProUGUI tmOrgName = c.FindTextMeshPro(record, "OrganizationName/Text");
            tmOrgName.text = group.organization_name;
            columnNames.Add(tmOrgName);

            TextMeshProUGUI tmGroupName = c.FindTextMeshPro(record, "GroupName/Text");
            tmGroupName.text = group.name;
            columnNames.Add(tmGroupName);

            TextMeshProUGUI tmWorkbookName = c.FindTextMeshPro(record, "WorkbookName/Text");
            // SortWorkbook reorders group.workbooks in place by workbook_sort_order before the
            // names are joined, each one wrapped in 【】.
            List<Workbooks> workbooks = SortWorkbook(group.workbooks);
            StringBuilder workbookNames = new StringBuilder();
            foreach (var wb in workbooks)
            {
                workbookNames.Append("【" + wb.workbook_name + "】");
            }
            tmWorkbookName.text = workbookNames.ToString();
            columnNames.Add(tmWorkbookName);

            // 行ごとの最大高さを獲得し設定
            var maxTextHeight = GetMaxHeight(record, columnNames);
            AdjustLineHeight(record, columnNames, maxTextHeight);

            add_height += maxTextHeight;

            // add_height is the running total, so after the loop totalGroupHeight is the sum of
            // all rows. Rows of 40, 58 and 40 give 138, which EditDisplay uses to push the license
            // table down.
            totalGroupHeight = add_height;

            // 申請済のグループか否かで申請ボタンかテキスト表示
            c.AppliedGroups.Add(group.display_id);

            // 「申請中」表示
            if (group.applying == 0)
            {
                // 文字の色をグレー
                tmOrgName.color = applyTextColor;
                tmGroupName.color = applyTextColor;
                tmWorkbookName.color = applyTextColor;

                // 申請取消ボタン表示
                GameObject ocb = record.transform.Find("Applying").gameObject;
                ocb.SetActive(true);

                // 申請取消ボタンに各要素セット
                Button button = ocb.transform.Find("Button").gameObject.GetComponent<Button>();
                // The lambda captures this iteration's group, so each row's button opens the
                // cancel modal for its own group with that group's display_id, organization, name
                // and id.
                button.onClick.AddListener(() =>
                {
                    CallConfirmModal(1, group.display_id, group.organization_name, group.name, group.id);
                });

                // 申請取消ボタンの高さ調整
                Text applyText = ocb.transform.Find("Text").gameObject.GetComponent<Text>();
                // The Applying block is stretched to the row height, and its button and label are
                // set to y 0 so they stay aligned with the resized row.
                ocb.GetComponent<RectTransform>().sizeDelta = new Vector2(ocb.GetComponent<RectTransform>().sizeDelta.x, maxTextHeight);
                button.GetComponent<RectTransform>().anchoredPosition = new Vector2(button.GetComponent<RectTransform>().anchoredPosition.x, 0f);
                applyText.GetComponent<RectTransform>().anchoredPosition = new Vector2(applyText.GetComponent<RectTransform>().anchoredPosition.x, 0f);
            }
            else
            {
                GameObject approved = record.transform.Find("Approved").gameObject;
                approved.SetActive(true);
                // The Approved marker is stretched to the same row height.
                approved.GetComponent<RectTransform>().sizeDelta = new Vector2(approved.GetComponent<RectTransform>().sizeDelta.x, maxTextHeight);
            }
            j++;
        }
        add_height = 0;
    }

    public void SetLicenseList()
    {
        c.DestoryChildGameObject(licenseContent);

        // jsonデータから生成
        List<LicenseListData> licenses = new List<LicenseListData>();
        // Same pattern as the groups, reading LicenseListData from every .json file under
        // Licenses.
        foreach (string file in Directory.GetFiles(Application.persistentDataPath + "/" + "Licenses" + "/", "*.json", SearchOption.AllDirectories))
        {
            LicenseListData license = JsonUtility.FromJson<LicenseListData>(File.ReadAllText(file));
            licenses.Add(license);
        }

        // 教材リスト横の「+」ボタン押下からの入力処理
        licenseInputButton.onClick.RemoveAllListeners();
        licenseInputButton.onClick.AddListener(() =>
        {
            registLicense.PressRegistLicenseButton();
        });

        if (licenses.Count == 0)
        {
            noLicensesText.SetActive(true);
            return;
        }
        else
        {
            noLicensesText.SetActive(false);
        }


        // DateTime.Parse uses the current culture and throws on an unparsable registered_at.
        // Sorting ascending and then calling Reverse puts the newest registration first.
        licenses.Sort((a, b) =>
        {
            DateTime dateTimeA = DateTime.Parse(a.registered_at);
            DateTime dateTimeB = DateTime.Parse(b.registered_at);
            return dateTimeA.CompareTo(dateTimeB);
        });

        licenses.Reverse();

        int j = 1;
        float add_height = 0;
        foreach (LicenseListData license in licenses)
        {
            var columnNames = new List<TextMeshProUGUI>();
            GameObject record = c.CreateGameObject(licenseContent.transform, "LicenseRecord", j);

            TextMeshProUGUI tmWorkbookName = c.FindTextMeshPro(record, "WorkbookName/Text");
            tmWorkbookName.text = license.workbook_name;
            columnNames.Add(tmWorkbookName);

            TextMeshProUGUI tmPackageName = c.FindTextMeshPro(record, "PackageName/Text");
            tmPackageName.text = license.package_name;
            columnNames.Add(tmPackageName);

            // Start and end are each formatted by DisplayDateTime and joined with 〜. The same
            // string is reused in the release modal.
            string startAt = DisplayDateTime(license.start_at);
            string expiredAt = DisplayDateTime(license.expired_at);
            string period = startAt + "〜" + expiredAt;
            TextMeshProUGUI tmPeroid = c.FindTextMeshPro(record, "AvailablePeriod/Text");
            tmPeroid.text = period;
            columnNames.Add(tmPeroid);

            // 行ごとの最大高さを獲得し設定
            var maxTextHeight = GetMaxHeight(record, columnNames);
            AdjustLineHeight(record, columnNames, maxTextHeight);

            add_height += maxTextHeight;

            totalLicenseHeight = add_height;

            // The LicenseKey cell is stretched to the row height before one of its two variants is
            // shown.
            GameObject cs = record.transform.Find("LicenseKey").gameObject;
            cs.GetComponent<RectTransform>().sizeDelta = new Vector2(cs.GetComponent<RectTransform>().sizeDelta.x, maxTextHeight);

            // An empty or null user_license_id shows the organization label with no release
            // button. Otherwise the personal label appears, along with a release button that opens
            // modal type 2 for this license's id.
            if (string.IsNullOrEmpty(license.user_license_id))
            {
                GameObject org = record.transform.Find("LicenseKey/OrganizationText").gameObject;
                org.SetActive(true);
                org.GetComponent<RectTransform>().sizeDelta = new Vector2(org.GetComponent<RectTransform>().sizeDelta.x, maxTextHeight);
                org.GetComponent<RectTransform>().anchoredPosition = new Vector2(org.GetComponent<RectTransform>().anchoredPosition.x, -(maxTextHeight / 2));
            }
            else
            {
                GameObject personal = record.transform.Find("LicenseKey/PersonalText").gameObject;
                GameObject rButton = record.transform.Find("LicenseKey/ReleaseButton").gameObject;

                personal.SetActive(true);
                rButton.SetActive(true);

                var rButtonComponent = rButton.GetComponent<Button>();
                rButtonComponent.onClick.AddListener(() =>
                {
                    // Passes null as the first item because modal type 2 does not display it.
                    // period is this row's own formatted range.
                    CallConfirmModal(2, null, license.workbook_name, period, license.user_license_id);
                });
                personal.GetComponent<RectTransform>().anchoredPosition = new Vector2(personal.GetComponent<RectTransform>().anchoredPosition.x, -(maxTextHeight / 2));
                rButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(rButton.GetComponent<RectTransform>().anchoredPosition.x, 0f);
            }
            j++;
        }
        add_height = 0;
    }



    /// <summary>
    /// num selects the modal: 1 cancels a group request and 2 releases a license. Any other value
    /// opens the modal without changing the title, lines or enter action. Enter listeners are
    /// cleared first so only the chosen action runs, and item4 and item5 are blanked because
    /// neither type uses them.
    /// </summary>
    private void CallConfirmModal(int num, string i1, string i2, string i3, string id)
    {
        modalEnterBtn.onClick.RemoveAllListeners();
        modal.SetActive(true);
        confirmModal.SetActive(true);
        item4.text = "";
        item5.text = "";
        switch (num)
        {
            case 1:
                modalTitle.text = "グループ所属申請取消確認";
                modalFirstText.text = "以下のグループ所属申請を取消します。";
                item1.text = "グループID：\u3000" + i1;
                item2.text = "学校：\u3000" + i2;
                item3.text = "グループ名：\u3000" + i3;
                modalEnterBtn.onClick.AddListener(() =>
                {
                    registGroup.PressCancelApplyButton(id);
                });
                modalEnterBtnTxt.text = "申請取消";
                break;
            case 2:
                modalTitle.text = "シリアルコード解除確認";
                modalFirstText.text = "以下の教材を解除します。\n解除すると、教材が利用できなくなります。";
                item1.text = "シリアルコード：\u3000XXXXXXXXXXXX";
                item2.text = "教材名：\u3000" + i2;
                item3.text = "有効期間：\u3000" + i3;
                modalEnterBtn.onClick.AddListener(() =>
                {
                    registLicense.PressReleaseLicenseButton(id);
                });
                modalEnterBtnTxt.text = "解除";
                break;
        }

        modalCloseButton.onClick.AddListener(() =>
        {
            c.ModalClose();
        });
    }

    // グループ情報照会APIのデータ処理
    // グループ情報照会APIは<学校ID>と<グループID>から<グループ名>と<教材名>を取得する形式
    // IDチェック不要
    // str: APIで取得した人が入力したグループIDより得られた情報
    public void GroupRegistConfirm(string str, string groupCode)
    {
        // str is the response's data object, re-serialized by RegistGroup.OnConfirmGroupSuccess.
        // Its workbooks are sorted and written into item5, with two ideographic spaces after each
        // name.
        var groupConfirmData = JsonUtility.FromJson<GroupConfirmData>(str);

        item5.text = "";

        modalEnterBtn.onClick.RemoveAllListeners();
        modal.SetActive(true);
        confirmModal.SetActive(true);
        modalTitle.text = "グループ所属申請確認";
        modalFirstText.text = "以下のグループに所属申請をします。";
        item1.text = "グループID：\u3000" + groupCode;
        item2.text = "学校名：\u3000" + groupConfirmData.organization_name;
        item3.text = "グループ名：\u3000" + groupConfirmData.group_name;
        item4.text = "グループ利用教材：";

        List<Workbooks> workbooks = SortWorkbook(groupConfirmData.workbooks);
        StringBuilder sb1 = new StringBuilder();
        foreach (var wb in workbooks)
        {
            sb1.Append(wb.workbook_name + "\u3000\u3000");
        }
        item5.text = sb1.ToString();

        // Enter submits the register request using the code the user typed, which this lambda
        // captures.
        modalEnterBtn.onClick.AddListener(() =>
        {
            registGroup.PressRegistGroupButton(groupCode);
        });
        modalEnterBtnTxt.text = "申請";

        modalCloseButton.onClick.AddListener(() =>
        {
            c.ModalClose();
        });
    }



    // グループ情報と教材情報の位置等調整
    private void ChangePositionAndHeight()
    {
        // グループレコード表示行数
        int groupObjCount = groupContent.transform.childCount;
        // A zero count is raised to 1, so an empty table still counts as one row in the limit
        // check in EditDisplay.
        if (groupObjCount == 0)
        {
            groupObjCount = 1;
        }

        // The license count gets the same floor and is stored in the field so later EditDisplay
        // calls can reuse it.
        licenseRecordNum = licenseContent.transform.childCount;
        if (licenseRecordNum == 0)
        {
            licenseRecordNum = 1;
        }

        EditDisplay(groupObjCount);
    }

    public void EditDisplay(int groupObjCount)
    {
        // グループレコードの数の合計の高さを見て教材位置調整
        RectTransform trans = licenseList.GetComponent<RectTransform>();
        // The license table's y is its default minus ADD_HEIGHT and the total group height. With
        // groups totalling 138, newY = -550 - (36 + 138) = -724. The x position always resets to
        // the default.
        float newY = DFAULT_LICENSE_TABLE_Y_POS - (ADD_HEIGHT + totalGroupHeight);
        trans.anchoredPosition = new Vector2(DFAULT_LICENSE_TABLE_X_POS, newY);

        // Example: 3 groups and 2 licenses give 5 > 4. With group rows of 138 and license rows of
        // 100, scrollHeight = 138 + 100 - 108 = 130 and the height becomes 930. At 4 rows or fewer
        // the height is not touched, so it keeps any value set earlier.
        if (groupObjCount + licenseRecordNum > LIMIT_ALL_RECORD)
        {
            float scrollHeight = totalGroupHeight + totalLicenseHeight - 108f;
            float newHeight = DEFAULT_SCROLL_HEIGHT + scrollHeight;
            float x = scrollContent.GetComponent<RectTransform>().sizeDelta.x;
            scrollContent.GetComponent<RectTransform>().sizeDelta = new Vector2(x, newHeight);
        }
    }

    /// <summary>
    /// Parses with the current culture and formats as a four-digit year, month and day separated by
    /// dots. Throws FormatException on unparsable input.
    /// </summary>
    public string DisplayDateTime(string d)
    {
        return DateTime.Parse(d).ToString("yyyy.MM.dd");
    }

    /// <summary>
    //  return workbook_sort_orderに基づきワークブックの並び替え
    /// <summary>
    private List<Workbooks> SortWorkbook(List<Workbooks> workbooks)
    {
        // Sorts the passed list in place and returns that same list, so the caller's data is
        // reordered too. Ties have no guaranteed order.
        workbooks.Sort((a, b) => a.workbook_sort_order.CompareTo(b.workbook_sort_order));
        return workbooks;
    }
}
