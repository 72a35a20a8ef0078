/*
 * Wraps lists of bookmark ids or bookmark fragments in Serializable classes so each list
 * serializes as one object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UnSendBookmarkIds
{
    public List<string> bookmark_ids;
}

[Serializable]
public class UnSendBookmarks
{
    public List<Bookmark.BookmarkFragment> bookmarks;
}
