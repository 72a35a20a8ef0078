/*
 * Supports the group and license screens by instantiating prefabs from Resources, clearing child
 * objects, closing modals and mirroring server JSON into per-record files under the persistent
 * data folder. UpdateFolder replaces a folder's whole set of .json files with one file per entry
 * of the node's data array, naming each file from the entry's ids. Start must have found the
 * message component by tag before ToWelcomeScene is called.
 */
using Jaltalia;
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

public class GroupLicenseController : MonoBehaviour
{
    private readonly string groupLicensePrefabPath = "Prefabs/GroupLicense/";
    [SerializeField]
    private GameObject modal;
    [SerializeField]
    private GameObject confirmModal;
    private MessageGetMinutes messageGetMinutes;
    private List<string> appliedGroups;

    // Start is called before the first frame update
    void Start()
    {
        // The scene needs an object tagged GetMessages that carries a MessageGetMinutes component,
        // or this line throws.
        messageGetMinutes = GameObject.FindGameObjectWithTag("GetMessages").GetComponent<MessageGetMinutes>();
    }

    public GameObject CreateGameObject(
        Transform parentTransform,
        string prefabName,
        int number = 0
    )
    {
        // Loads from Resources/Prefabs/GroupLicense/; a non-zero number is appended to the name,
        // e.g. "Row" with 3 gives "Row3", while 0 keeps the bare name.
        var path = groupLicensePrefabPath + prefabName;
        GameObject prefab = null;
        prefab = Instantiate(Resources.Load(path)) as GameObject;
        prefab.transform.SetParent(parentTransform, false);
        if (number != 0)
        {
            prefab.name = string.Format("{0}{1}", prefabName, number);
        }
        else
        {
            prefab.name = prefabName;
        }
        return prefab;
    }

    public void DestoryChildGameObject(GameObject parent)
    {
        // Destroy is deferred until the end of the frame, so childCount stays fixed and each child
        // is reached.
        if (parent.transform.childCount > 0)
        {
            for (int i = 0; i < parent.transform.childCount; ++i)
            {
                Destroy(parent.transform.GetChild(i).gameObject);
            }
        }
    }

    public TextMeshProUGUI FindTextMeshPro(GameObject parent, string child)
    {
        return parent.transform.Find(child).GetComponent<TextMeshProUGUI>();
    }

    public void UpdateFolder(JsonNode node, string folderName)
    {
        var folderDirectoryPath = Application.persistentDataPath + "/" + folderName + "/";
        if (!Directory.Exists(folderDirectoryPath))
        {
            Directory.CreateDirectory(folderDirectoryPath);
        }

        // Before write files, delete all files.
        string[] targets = Directory.GetFiles(folderDirectoryPath, "*.json", SearchOption.AllDirectories);
        // Existing .json files, including those in subfolders, are removed first so that records
        // missing from the new data do not remain.
        foreach (string t in targets)
        {
            File.Delete(t);
        }
        // Save data.
        foreach (JsonNode child in node["data"])
        {

            string json = "";
            string targetFile = "";
            if (folderName == "Groups")
            {
                string id = child["id"].GetString();
                json = MiniJSON.Json.Serialize(child.obj);
                targetFile = folderDirectoryPath + id + ".json";
            }
            else if (folderName == "Licenses")
            {
                string workbookId = child["workbook_id"].GetString();
                string packageId = child["package_id"].GetString();
                string userLicenseId = child["user_license_id"].GetString();
                json = MiniJSON.Json.Serialize(child.obj);
                if (String.IsNullOrEmpty(userLicenseId))
                {
                    // An empty user_license_id gives a file named with "organization", e.g.
                    // w1-p2-organization.json.
                    targetFile = folderDirectoryPath + workbookId + "-" + packageId + "-" + "organization" + ".json";
                }
                else
                {
                    targetFile = folderDirectoryPath + workbookId + "-" + packageId + "-" + userLicenseId + ".json";
                }
            }
            // If no file(group/license id) present, create file in groups file

            if (targetFile.Length > 0 && !IsInsideFolder(folderDirectoryPath, targetFile))
            {
                // A name that resolves outside the folder, for example an id containing "../", is
                // not written; the check compares full paths ordinally.
                continue;
            }
            File.WriteAllText(targetFile, json);
        }
    }

    private static bool IsInsideFolder(string folderPath, string filePath)
    {
        string fullFolder = Path.GetFullPath(folderPath);
        string fullFile = Path.GetFullPath(filePath);
        // The folder path ends with a separator, so a sibling folder sharing the same prefix does
        // not match.
        return fullFile.StartsWith(fullFolder, StringComparison.Ordinal);
    }

    public void ModalClose()
    {
        modal.SetActive(false);
        confirmModal.SetActive(false);
    }

    public void ToWelcomeScene()
    {
        GameObject workbooksManager = GameObject.Find("WorkbooksManager");
        if (workbooksManager != null)
        {
            Destroy(workbooksManager);
            workbooksManager = null;
        }
        messageGetMinutes.GetMessage();
    }

    public List<string> AppliedGroups { get => appliedGroups; set => appliedGroups = value; }
}
