/*
 * Builds a table of publication status for each question bundle from JSON files in the app's
 * persistent data folder, then answers whether a bundle is available now. Read parses the *.json
 * files in ListPublish into the static infoTable, and check loads the table on first use and
 * decides by the published flag and the publish_at time. The table is shared static state and is
 * rebuilt only when Read is called again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Jaltalia
{
    public class PublishInfo
    {
        public bool published;
        public string publish_at;
    }

    public class WorkbookPublish 
    {
        /// <summary>
        /// Keyed by question_bundle_id; it stays null until Read runs.
        /// </summary>
        public static Dictionary<string, PublishInfo> infoTable;

        public static void Read() 
        {
            infoTable = new Dictionary<string, PublishInfo> ();
            string[] files = Directory.GetFiles (Application.persistentDataPath + "/ListPublish/", "*.json");
            foreach (string file in files) 
            {
                JsonNode j = JsonNode.Parse (File.ReadAllText (file));
                if (j != null) 
                {
                    // Each file is walked as a collection of entries, and an id seen again, in the
                    // same file or a later one, replaces the earlier info.
                    foreach (JsonNode i in j) 
                    {
                        if (i != null) 
                        {
                            string qid = i["question_bundle_id"].GetString ();
                            string str_published = i["published"].GetString ();
                            string str_publish_at = i["publish_at"].GetString ();
                            PublishInfo info = new PublishInfo ();
                            // Only the string "true", in any letter case, counts as published.
                            if (string.Equals (str_published, "true", StringComparison.OrdinalIgnoreCase)) {
                                info.published = true;
                            } else {
                                info.published = false;
                            }
                            if (str_publish_at == null) {
                                info.publish_at = null;
                            } else {
                                info.publish_at = str_publish_at;
                            }
                            infoTable [qid] = info;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ids absent from the table count as available; otherwise a bundle is available only if it
        /// is published and its publish_at is null or not later than local now, so a future
        /// publish_at returns false.
        /// </summary>
        public static bool check(string question_bundle_id) 
        {
            if (infoTable == null) 
            {
                Read ();
            }
            if (infoTable.ContainsKey (question_bundle_id)) 
            {
                if (!infoTable [question_bundle_id].published) 
                {
                    return false;
                } 
                else if (infoTable [question_bundle_id].publish_at == null) 
                {
                    return true;
                }
                else if (DateTime.Parse(infoTable [question_bundle_id].publish_at) <= DateTime.Now) {
                    return true;
                } 
                else 
                {
                    return false;
                }
            } 
            else 
            {
                return true;
            }
        }
    }
}
