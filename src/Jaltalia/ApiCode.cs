/*
 * Names the endpoints of the student API; Api.PATHS maps each value to the path appended to
 * api_server.
 */
namespace Jaltalia
{
    /// <summary>
    /// Endpoints of the student API. Api maps each value to its path under Api.api_server.
    /// </summary>
    public enum ApiCode
    {
        USER,
        USER_LOGIN,
        USER_WITHDRAW,
        WORKBOOKS,
        USER_WORKBOOK_ORIGINAL,
        USER_WORKBOOK_PUBLISH,
        WORKBOOK_EVALUATION_AXES,
        /// <summary>
        /// SHEETS/SHEETS_SEND, ANSWER/ANSWER_GET and MESSAGE_SEND/MESSAGE_LIST each share one path,
        /// so only the HTTP method given to Call or CallGet tells a pair apart.
        /// </summary>
        SHEETS,
        SHEETS_SEND,
        ANSWER,
        ANSWER_GET,
        MESSAGE_SEND,
        MESSAGE_LIST,
        ANNOUNCE_LIST,
        HOMEWORKS,
        LAST_LEARNED_QUESTIONS,
        GROUPS,
        GET_LICENSE,
        REGIST_LICENSE,
        RELEASE_LICENSE,
        REGIST_SETGROUP_CONFIRM,
        REGIST_SETGROUP_EXECUTE,
        REGIST_SETGROUP_CANCEL,
        REGIST_EXECUTE,
        REGIST_EXTERNAL_USER,
        SETTING_CHANGE_NAME,
        SETTING_CHANGE_PASSWORD,
        MEDIA,
        BOOKMARKS_SEND,
        BOOKMARKS_DELETE,
        MAP_MASTER_MEDIA_POPUP,
        MAP_MASTER_MEDIA_FROM_TYPE,
        MAP_MASTER_MEDIA_SUGOROKU,
        /// <summary>
        /// Any new value needs a PATHS entry, or Call and CallGet throw KeyNotFoundException for
        /// it.
        /// </summary>
        MAP_MASTER_MAP_NUMBERS,
    }
}
