/*
 * Builds the local storage folder paths that the app reads and writes: each method joins Unity's
 * Application.persistentDataPath with one fixed folder name. Every folder constant starts and ends
 * with a slash, so a caller can append a file name directly, as the message loader does with a
 * message id plus ".json". Nothing here creates a folder or checks that one exists; the caller
 * must do that before writing. Each path is built fresh on every call, and nothing is cached.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jaltalia
{
	public class JaltaliaPath
	{
		/// <summary>
		/// The leading slash joins each folder to the root path and the trailing slash lets a file
		/// name follow, so a new folder constant needs both.
		/// </summary>
		private const string LIST = "/List/";
		private const string STUDYLOG = "/Study/";
		private const string BESTSCORE = "/BestScore/";
		private const string QUESTIONBUNDLE = "/QuestionBundle/";
		private const string QUESTION = "/Question/";
		private const string SHEETS = "/Sheets/";
		private const string BOOKMARK = "/Bookmark/";
		private const string MESSAGE = "/Message/";
		private const string ANNOUNCE = "/Announce/";
		
		private const string IMAGE = "/Image/";
		private const string THUMBNAIL = "/Thumbnail/";
		
		private const string HOMEWORK = "/Homeworks/";
		private const string RECORDS = "/Records/";
		private const string LASTLEARNEDQUESTION = "/LastLearnedQuestions/";
		private const string IMAGEINFO = "/ImageInfo/";
        		
		private const string WORKBOOKIMAGE = "/WorkbookImage/";

		private const string EVALUATION_AXES = "/EvaluationAxes/";
        

        public static string ListPath()
        {
            // Example: with a root of /data/app this returns /data/app/List/, and a file in it
            // needs only its name appended.
            return Application.persistentDataPath + LIST;
        }

        public static string StudyLogPath()
        {
            return Application.persistentDataPath + STUDYLOG;
        }

        public static string BestScorePath()
        {
            return Application.persistentDataPath + BESTSCORE;
        }

        public static string QuestionBundlePath()
        {
            return Application.persistentDataPath + QUESTIONBUNDLE;
        }

        public static string QuestionPath()
        {
            return Application.persistentDataPath + QUESTION;
        }

        public static string SheetsPath()
        {
            return Application.persistentDataPath + SHEETS;
        }

        public static string BookmarkPath()
        {
            return Application.persistentDataPath + BOOKMARK;
        }

        public static string MessagePath()
        {
            return Application.persistentDataPath + MESSAGE;
        }

        public static string AnnouncePath()
        {
            return Application.persistentDataPath + ANNOUNCE;
        }

        public static string ImagePath()
        {
            return Application.persistentDataPath + IMAGE;
        }

        public static string ThumbnailPath()
        {
            return Application.persistentDataPath + THUMBNAIL;
        }

        public static string HomeworkPath()
        {
            return Application.persistentDataPath + HOMEWORK;
        }

        public static string RecordsPath()
        {
            return Application.persistentDataPath + RECORDS;
        }

        public static string LastLearnedQuestionPath()
        {
            return Application.persistentDataPath + LASTLEARNEDQUESTION;
        }

        public static string ImageInfoPath()
        {
            return Application.persistentDataPath + IMAGEINFO;
        }

        public static string WorkbookImagePath()
        {
            return Application.persistentDataPath + WORKBOOKIMAGE;
        }
        /// <summary>
        /// Unlike the method name, the folder constant has no Workbook prefix: this resolves to the
        /// root plus /EvaluationAxes/.
        /// </summary>
        public static string WorkbookEvaluationAxesPath()
		{
            return Application.persistentDataPath + EVALUATION_AXES;
		}
    }
}
