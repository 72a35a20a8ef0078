/*
 * Serializable data records for group lists, license lists and group confirmation, where each
 * group holds its workbooks. Field names match snake_case JSON keys; workbook_id, package_id and
 * user_license_id are the same keys GroupLicenseController reads to name saved files.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GroupListData
{
    public string id;
    public string display_id;
    public string name;
    public string organization_name;
    public string organization_id;
    public int applying;
    public List<Workbooks> workbooks;
}

[Serializable]
public class LicenseListData
{
    public string workbook_year;
    public string workbook_id;
    public string workbook_image_url;
    public string workbook_name;
    public int workbook_sort_order;
    public string package_id;
    public string package_name;
    public string user_license_id;
    public string start_at;
    public string expired_at;
    public string registered_at;
}

[Serializable]
public class GroupConfirmData
{
    public string group_name;
    public string organization_name;
    public List<Workbooks> workbooks;
}

[Serializable]
public class Workbooks
{
    public string workbook_id;
    public string workbook_name;
    public int workbook_sort_order;
}
