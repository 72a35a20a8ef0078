/*
 * ScriptableObject asset holding the bookmark list plus unsent bookmark data, with serializable
 * classes that describe a bookmark as an id and a fragment of five path ids.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Bookmarks", menuName = "CreateBookmarksSO")]
[System.Serializable]
public class BookmarksScriptableObject : ScriptableObject
{
    public Bookmarks bookmarks;
    public UnSendBookmarks unSendBookmarks;
    public UnSendBookmarkIds unSendBookmarkIds;
}

[System.Serializable]
public class Bookmarks
{
    public List<Bookmark> bookmarks;
}

[System.Serializable]
public class Bookmark
{
    public string bookmark_id;
    public BookmarkFragment bookmarkFragment;

    /// <summary>
    /// Concatenates the five ids with no separator, so it equals bookmarkFragment.Id(); different
    /// splits can join to the same string, e.g. "ab"+"c" and "a"+"bc".
    /// </summary>
    public string Id()
    {
        return bookmarkFragment.workbook_id +
            bookmarkFragment.block_id +
            bookmarkFragment.chapter_id +
            bookmarkFragment.section_id +
            bookmarkFragment.term_id;
    }

    /// <summary>
    /// Returns a new fragment with the same five id strings, so changing its fields leaves this
    /// bookmark's fragment untouched.
    /// </summary>
    public BookmarkFragment ConvertToFragment()
    {
        return new BookmarkFragment
        {
            workbook_id = bookmarkFragment.workbook_id,
            block_id = bookmarkFragment.block_id,
            chapter_id = bookmarkFragment.chapter_id,
            section_id = bookmarkFragment.section_id,
            term_id = bookmarkFragment.term_id,
        };
    }

    [System.Serializable]
    public class BookmarkFragment
    {
        public string workbook_id;
        public string block_id;
        public string chapter_id;
        public string section_id;
        public string term_id;

        public string Id()
        {
            return workbook_id +
                block_id +
                chapter_id +
                section_id +
                term_id;
        }
    }
}
