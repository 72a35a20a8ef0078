/*
 * Keeps the bookmark list in the BookmarksScriptableObject loaded from Resources and mirrors it to
 * bookmarks.json under JaltaliaPath.BookmarkPath(). The other methods read bookmarks_so.bookmarks,
 * which LoadFromJson fills, so LoadFromJson is expected to run first. Each addition or removal
 * writes the whole list back to the file. Bookmarks are matched by comparing their Id() values.
 */
using UnityEngine;
using System.IO;
using Jaltalia;

public class LoadAndSaveBookMarks : MonoBehaviour
{

    public BookmarksScriptableObject bookmarks_so;

    public void LoadFromJson()
    {

        bookmarks_so = UnityEngine.Resources.Load<BookmarksScriptableObject>("ScriptableObject/Bookmarks");

        string dataString = null;
        string path = JaltaliaPath.BookmarkPath() + "bookmarks.json";

        if (!System.IO.Directory.Exists(Application.persistentDataPath + "/Bookmark"))
        {
            System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/Bookmark");
        }
        // A missing file is created empty and the in-memory list starts empty; this path returns
        // before the unsent lists below are reset.
        if (!File.Exists(path))
        {
            File.Create(path).Dispose();
            //BookmarksをNewしてやる
            bookmarks_so.bookmarks = new Bookmarks();
            bookmarks_so.bookmarks.bookmarks = new System.Collections.Generic.List<Bookmark>();
            return;
        }
        dataString = File.ReadAllText(path);
        bookmarks_so.bookmarks = JsonUtility.FromJson<Bookmarks>(dataString);

        // If deserialization yields null, an empty list is used instead.
        if (bookmarks_so.bookmarks == null)
        {
            bookmarks_so.bookmarks = new Bookmarks();
            bookmarks_so.bookmarks.bookmarks = new System.Collections.Generic.List<Bookmark>();
        }

        //Json読み込んだ時がしおりのjsonとの同期をとるために未送信のしおり情報を初期化する。
        bookmarks_so.unSendBookmarks.bookmarks = new System.Collections.Generic.List<Bookmark.BookmarkFragment>();
        bookmarks_so.unSendBookmarkIds.bookmark_ids = new System.Collections.Generic.List<string>();
    }

    private void SaveToJson()
    {

        bookmarks_so = UnityEngine.Resources.Load<BookmarksScriptableObject>("ScriptableObject/Bookmarks");

        string path = JaltaliaPath.BookmarkPath() + "bookmarks.json";
        System.IO.File.WriteAllText(path, JsonUtility.ToJson(bookmarks_so.bookmarks), System.Text.Encoding.UTF8);
    }

    public void AddBookmark(Bookmark bookmark)
    {

        bookmarks_so.bookmarks.bookmarks.Add(bookmark);
        SaveToJson();
    }

    public void RemoveBookmark(Bookmark bookmark)
    {
        // Returning right after Remove leaves the foreach before the changed list is enumerated
        // again, which would throw; only the first match is removed.
        foreach (var b in bookmarks_so.bookmarks.bookmarks)
        {
            if (b.Id() == bookmark.Id())
            {
                bookmarks_so.bookmarks.bookmarks.Remove(b);
                SaveToJson();
                return;
            }
        }
    }

    public bool IsBookmarkExist(Bookmark bookmark)
    {

        foreach (var b in bookmarks_so.bookmarks.bookmarks)
        {
            if (b.Id() == bookmark.Id())
            {
                return true;
            }
        }
        return false;
    }



    // 再利用できます。
    public bool ToggleBookmark(Bookmark bookmark)
    {

        // Returns the new state: false after removing an existing bookmark, true after adding one.
        if (IsBookmarkExist(bookmark))
        {

            RemoveBookmark(bookmark);
            SaveToJson();
            return false;
        }
        else //存在しなかったら
        {

            AddBookmark(bookmark);
            SaveToJson();
            return true;
        }
    }

    private void OnDestroy()
    {

    }
}
