/*
 * Wipes and re-creates the app's locally cached data. The data lives in named folders under
 * Application.persistentDataPath and in PlayerPrefs keys. CacheControl deletes the contents of its
 * listed folders, then removes a fixed set of PlayerPrefs keys. Initializer creates the folders at
 * startup. The static notCacheClearList is shared state: SetNotCacheClearList must be called
 * before ClearDirs, and ClearDirs empties the list afterwards, so an exclusion covers only the
 * next clear.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace Jaltalia
{
	public class CacheControl
	{
		/// <summary>
		/// Folder names cleared by ClearDirs; ImageInfo is left out along with Image, and both are
		/// emptied only through ImageCacheClear.
		/// </summary>
		public static readonly string[] CACHE_CLEAR_DIRS = {
			"Announce",
			"Bookmark",
			"List",
			"ListPublish",
			"Message",
			"Sheets",
			"QuestionBundle",
			"Question",
			"Study",
			"MessageUnsent",
            "Homeworks",
			"AnswerUnsent",
            "LastLearnedQuestions",
            "ListPublish",
            "EvaluationAxes",
            "Records",
            "Licenses",
            "Groups",
            "WorkbookImage",
			"BestScore"
        //testbookはキャッシュ消しません
        //"Image"は自分でクリアします
    };

		/// <summary>
		/// Entries accumulate across SetNotCacheClearList calls until ClearDirs resets the list;
		/// duplicates do no harm because only Contains is used.
		/// </summary>
		public static List<string> notCacheClearList = new List<string>();

        public static void SetNotCacheClearList(List<string> _notCacheClearList)
        {
            foreach(var notCache in _notCacheClearList)
            {
                notCacheClearList.Add(notCache);
            }
        }
		/// <summary>
		/// Folders are cleared first, then PlayerPrefs; the three flags pass straight through to
		/// ClearPlayerPrefs.
		/// </summary>
		public static void Clear(bool keep_token = false, bool keep_user = false, bool isForceUpdate = false)
		{
			ClearDirs();
			ClearPlayerPrefs(keep_token, keep_user, isForceUpdate);
		}

		public static void ClearDirs()
		{
            ClearLoginDictionaryData();
			foreach (string dir in CACHE_CLEAR_DIRS)
			{
				// For example, after SetNotCacheClearList(["Study"]) the Study folder keeps its
				// contents for this one clear.
				if(!notCacheClearList.Contains(dir))
				{
					ClearTargetDir(dir);
				}
			}

            // Runs only if every folder clear finished; if ClearTargetDir throws, the exclusions
            // stay in effect for the next call.
            ResetNotCatheClearList();
		}

        public static void ClearLoginDictionaryData()
        {
            //ログイン情報記録機能は現在使用していない機能のため、処理中止中
        }
        public static void ClearTargetDir(string dirname)
		{
			// E.g. "Study" becomes persistentDataPath + "/Study/"; a missing folder is skipped and
			// the folder itself is never removed.
			string dir_path = Application.persistentDataPath + "/" + dirname + "/";

			if (Directory.Exists(dir_path))
			{
				DirectoryInfo dir_info = new DirectoryInfo(dir_path);
				FileInfo[] file_infos = dir_info.GetFiles("*");
				foreach (FileInfo file_info in file_infos)
				{
					File.Delete(dir_path + file_info.Name);
				}
				// Subfolders are handled only one level deep; Directory.Delete is non-recursive
				// and throws if anything remains inside.
				DirectoryInfo[] dir_infos = dir_info.GetDirectories("*");
				// Study subfolders have every file removed before deletion.
				if(dirname == "Study")
				{
					foreach (DirectoryInfo info in dir_infos)
					{
						string directory_path = dir_path + info.Name;
                        string[] files = Directory.GetFiles(directory_path, "*");
                        foreach (string file_name in files)
                        {
                            File.Delete(file_name);
                        }
						Directory.Delete(directory_path);
					}
				}
				else
				{
					foreach (DirectoryInfo info in dir_infos)
					{
						string directory_path = dir_path + info.Name;
						// Other subfolders have only SaveData.json removed, so any other file left
						// there makes the following Directory.Delete throw.
						if(File.Exists(directory_path + "/" + "SaveData.json"))
						{
							File.Delete(directory_path + "/" + "SaveData.json");
						}
						Directory.Delete(directory_path);
					}
				}

			}
		}

		public static void ClearPlayerPrefs(bool keep_token = false, bool keep_user = false, bool isForceUpdate = false)
		{
			// With keep_token or keep_user set, the login token or user entry survives, while the
			// keys below are always removed.
			if (!keep_token)
			{
				PlayerPrefs.DeleteKey("token");
			}

			if (!keep_user)
			{
				PlayerPrefs.DeleteKey("user");
			}

			PlayerPrefs.DeleteKey("SAVE_ANNOUNCE_JSON_TEXTS");
			PlayerPrefs.DeleteKey("SAVE_MESSAGE_JSON_TEXTS");
			PlayerPrefs.DeleteKey("PREV_LIST_DISPLAY");
			PlayerPrefs.DeleteKey("FirstLoading");
			PlayerPrefs.DeleteKey("Welcome");

            // Study問題回答履歴・途中データ削除
            DeleteAnswerSaveDataPrefs();

            // A forced update keeps the sample-download flag, so samples are not fetched again.
            if(!isForceUpdate)
            {
                //サンプル問題をダウンロード済みのフラグを除く
                PlayerPrefs.DeleteKey("sampleDownloadFlg");
            }

            //ヘルプボタンを有効化するためのプレイヤープレフスを除く
            PlayerPrefs.DeleteKey("IsCheckedDisableHelpDisplay");

			PlayerPrefs.DeleteKey("since");
			PlayerPrefs.DeleteKey("IsBelongingToGroup");
            PlayerPrefs.DeleteKey("announce_updated_at");
            PlayerPrefs.DeleteKey("external_user");
            PlayerPrefs.DeleteKey("last_update");
            PlayerPrefs.DeleteKey("last_check_latest_version");

            // Study 前回是正した回答選択用（注意：ユーザー切替時削除対象）
            PlayerPrefs.DeleteKey("PrevSceneName");

            // Home 復習/クイズ回数初期化
            PlayerPrefs.DeleteKey("ReviewDataIndex");

            // Study 中教科書先生用回答保存（当該先生の教科書利用時の連続した問題演習中保存用）
            PlayerPrefs.DeleteKey("MIDDLE_ANSWER_SECOND");

            // Challenge/Exam 学習履歴DLフラグ削除
            PlayerPrefs.DeleteKey("IsPermitedLearningHistoryHandling");

            // map-master 紹介を始めからやる
            PlayerPrefs.DeleteKey("map-master-start-with-introduction");
        }

        public static void ResetNotCatheClearList()
        {
			// Replaces the list with a new one rather than emptying it in place.
			notCacheClearList = new List<string>();
		}

		/// <summary>
		/// Image配下のキャッシュフォルダ絵と実際の画像をクリアする
		/// </summary> 
		public static void ImageCacheClear()
		{
			// These two folders are not in CACHE_CLEAR_DIRS, so this is the only path that empties
			// them.
			ClearTargetDir("Image");
			ClearTargetDir("ImageInfo");
		}

		/// <summary>
		/// 評価観点のキャッシュ削除
		/// </summary>
		public static void EvaluationAxesCacheClear()
		{
			ClearTargetDir("EvaluationAxes");
		}

        /// <summary>
        /// 回答履歴削除
        /// </summary>
        public static void DeleteAnswerSaveDataPrefs()
        {
            PlayerPrefs.DeleteKey("AnswerSaveData");
        }
	}

	public class Initializer
	{
		/// <summary>
		/// Holds every folder CacheControl clears, plus Image and ImageInfo, so each one exists
		/// before any clear runs.
		/// </summary>
		public static readonly string[] INITHIALIZE_DIRS = {
			"Announce",
			"Bookmark",
			"Image",
			"List",
			"ListPublish",
			"Message",
			"Sheets",
			"QuestionBundle",
			"Question",
			"Study",
			"MessageUnsent",
            "Homeworks",
			"AnswerUnsent",
			"ImageInfo",
            "LastLearnedQuestions",
            "ListPublish",
            "EvaluationAxes",
            "Records",
            "Licenses",
            "Groups",
            "WorkbookImage",
			"BestScore"
        };

		public static void AppInitialize()
		{
			// Saved at once, so the flag persists even if a later step fails.
			PlayerPrefs.SetInt("LoginFlag", 1);
			PlayerPrefs.Save();

			// 本番
			Api.SwitchToApiServer();

			//DRM適用の判定（ここより前はDRMの判定がされていないのでパスをしない）
			Api.drm = true;

			//初期化用フォルダへディレクトリを作成する処理
			foreach (string dir in INITHIALIZE_DIRS)
			{
				string directoryPath = Application.persistentDataPath + "/" + dir + "/";

				// Existing folders and their contents are left untouched.
				if (!Directory.Exists(directoryPath))
				{
					Directory.CreateDirectory(directoryPath);
				}
			}

            //教科書画像キャシュの初期化
            ImageFs.initCache();
		}
	}
}
