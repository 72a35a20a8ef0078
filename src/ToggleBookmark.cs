/*
 * Toggles the bookmark for the term the WorkbooksManager currently points at, by asking the server
 * and then mirroring the result locally. AttachBookmark must run first: it finds the stored
 * bookmark for the current five ids or builds an unsaved one, and it records whether one existed.
 * Bookmark then either queues the fragment and posts the whole pending list, or queues the server
 * id and posts the pending delete list. The success callbacks update the shared bookmark store,
 * clear the pending queue and refresh both this toggle's image and the matching TermButton.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using Jaltalia;
using BestHTTP;

public class ToggleBookmark : MonoBehaviour
{
    [SerializeField]
    Bookmark bookmark;

    LoadAndSaveBookMarks bookmarkManager;
    WorkbooksManager manager;
    BlocksList blist;

    /// <summary>
    /// True when the attached bookmark exists in the store; this value picks the add or remove
    /// call.
    /// </summary>
    bool isBookmarked;

    void Start()
    {
        bookmarkManager = FindObjectOfType<LoadAndSaveBookMarks>();
        manager = FindObjectOfType<WorkbooksManager>();
        blist = FindObjectOfType<BlocksList>();
    }

    public void AttachBookmark()
    {
        // Looks up the stored bookmark matching all five current ids.
        bookmark = bookmarkManager.bookmarks_so.bookmarks.bookmarks.Find(x =>
            x.bookmarkFragment.workbook_id == manager.CurrentWorkBookId &&
            x.bookmarkFragment.block_id == manager.CurrentBlockId &&
            x.bookmarkFragment.chapter_id == manager.CurrentChapterId &&
            x.bookmarkFragment.section_id == manager.CurrentSectionId &&
            x.bookmarkFragment.term_id == manager.CurrentTermId);

        // Without a match, a new bookmark with no server id is built from the current ids and
        // marked as not bookmarked.
        if (bookmark == null)
        {
            bookmark = new Bookmark();
            bookmark.bookmarkFragment = new Bookmark.BookmarkFragment();
            bookmark.bookmarkFragment.workbook_id = manager.CurrentWorkBookId;
            bookmark.bookmarkFragment.block_id = manager.CurrentBlockId;
            bookmark.bookmarkFragment.section_id = manager.CurrentSectionId;
            bookmark.bookmarkFragment.chapter_id = manager.CurrentChapterId;
            bookmark.bookmarkFragment.term_id = manager.CurrentTermId;

            isBookmarked = false;
        }
        else
        {
            isBookmarked = true;
        }
    }

    public void Bookmark()
    {
        if (isBookmarked)
        {
            RemoveBookmarkApi();
        }
        else
        {
            AddBookmarkApi();
        }
    }

    public void AddBookmarkApi()
    {
        // The pending list is created on first use.
        if (bookmarkManager.bookmarks_so.unSendBookmarks.bookmarks == null)
        {
            bookmarkManager.bookmarks_so.unSendBookmarks.bookmarks =
                new List<Bookmark.BookmarkFragment>();
        }

        // Fragments are compared by Id(), so tapping twice before a reply does not queue the same
        // term twice.
        if (!bookmarkManager.bookmarks_so.unSendBookmarks.bookmarks.Exists(x => x.Id() == bookmark.ConvertToFragment().Id()))
        {
            bookmarkManager.bookmarks_so.unSendBookmarks.bookmarks.Add(bookmark.ConvertToFragment());
        }

        AccessToken accessToken = new AccessToken();
        accessToken.load();

        Api api = new Api();
        // Posts every pending fragment, not just this one, so items left in the queue are resent
        // here.
        api.Call(ApiCode.BOOKMARKS_SEND, "POST",
                 JsonUtility.ToJson(bookmarkManager.bookmarks_so.unSendBookmarks),
                 SendSuccess, SendFailed, accessToken);
    }

    public void RemoveBookmarkApi()
    {
        if (bookmarkManager.bookmarks_so.unSendBookmarkIds.bookmark_ids == null)
        {
            bookmarkManager.bookmarks_so.unSendBookmarkIds.bookmark_ids =
                new List<string>();
        }
        // Queues the attached bookmark's server id, skipping it if it is already pending.
        if (!bookmarkManager.bookmarks_so.unSendBookmarkIds.bookmark_ids.Contains(bookmark.bookmark_id))
        {
            bookmarkManager.bookmarks_so.unSendBookmarkIds.bookmark_ids.Add(bookmark.bookmark_id);
        }

        AccessToken accessToken = new AccessToken();
        accessToken.load();

        Api api = new Api();
        api.Call(ApiCode.BOOKMARKS_DELETE, "POST",
                 JsonUtility.ToJson(bookmarkManager.bookmarks_so.unSendBookmarkIds),
                 RemoveSuccess, RemoveFailed, accessToken);
    }

    public void SendSuccess(JsonNode json, string responseText = null)
    {
        // A code of "1" means success. Each returned bookmark, with its server id and five
        // location ids, is added to the local store.
        if (json["code"].GetString() == "1")
        {
            foreach (JsonNode bookmarks in json["data"]["bookmarks"])
            {
                Bookmark bm = new Bookmark();
                bm.bookmarkFragment = new Bookmark.BookmarkFragment();

                bm.bookmark_id = bookmarks["id"].GetString();
                bm.bookmarkFragment.workbook_id = bookmarks["workbook_id"].GetString();
                bm.bookmarkFragment.block_id = bookmarks["block_id"].GetString();
                bm.bookmarkFragment.chapter_id = bookmarks["chapter_id"].GetString();
                bm.bookmarkFragment.section_id = bookmarks["section_id"].GetString();
                bm.bookmarkFragment.term_id = bookmarks["term_id"].GetString();

                bookmarkManager.AddBookmark(bm);
            }
            isBookmarked = true;

            // for detail scene bookmark button
            bookmark = bookmarkManager.bookmarks_so.bookmarks.bookmarks.Find(x =>
                x.bookmarkFragment.workbook_id == manager.CurrentWorkBookId &&
                x.bookmarkFragment.block_id == manager.CurrentBlockId &&
                x.bookmarkFragment.chapter_id == manager.CurrentChapterId &&
                x.bookmarkFragment.section_id == manager.CurrentSectionId &&
                x.bookmarkFragment.term_id == manager.CurrentTermId);

            UpdateDisplay();

            // The pending list is cleared on any reply from the server. An empty failure callback
            // leaves it queued for the next send.
            bookmarkManager.bookmarks_so.unSendBookmarks.bookmarks.Clear();
        }
        else
        {
            bookmarkManager.bookmarks_so.unSendBookmarks.bookmarks.Clear();
        }
    }

    public void SendFailed(string responseText)
    {
    }

    public void RemoveSuccess(JsonNode json, string responseText = null)
    {
        if (json["code"].GetString() == "1")
        {
            // Removes from the local store each queued id that is still present; ids not found
            // there are skipped.
            foreach (string id in bookmarkManager.bookmarks_so.unSendBookmarkIds.bookmark_ids)
            {
                Bookmark b = bookmarkManager.bookmarks_so.bookmarks.bookmarks.Find(x => x.bookmark_id == id);
                if (b != null)
                {
                    bookmarkManager.RemoveBookmark(b);
                }
            }
            bookmarkManager.bookmarks_so.unSendBookmarkIds.bookmark_ids.Clear();  // Reset!
            isBookmarked = false;

            // Clearing the id leaves the fragment in place, so a later add can reuse it.
            bookmark.bookmark_id = null;

            UpdateDisplay();
        }
        else
        {
            bookmarkManager.bookmarks_so.unSendBookmarkIds.bookmark_ids.Clear();  // Reset when statusCode != 1, too.
        }
    }
    public void RemoveFailed(string responseText)
    {
    }

    public void UpdateDisplay()
    {
        // Finds the visible row for the attached bookmark's ids; null means the term has no row in
        // the current list.
        TermButton selectedTerm
         = blist.GetTermButton(bookmark.bookmarkFragment.workbook_id,
                               bookmark.bookmarkFragment.block_id, bookmark.bookmarkFragment.chapter_id,
                               bookmark.bookmarkFragment.section_id, bookmark.bookmarkFragment.term_id);
        // The child named "Image" must exist on this object. It shows the toggle's on or off
        // state.
        GameObject image = gameObject.transform.Find("Image").gameObject;
        if (bookmarkManager.IsBookmarkExist(bookmark))
        {
            if (selectedTerm != null)
            {
                // Sends On through the event system to the row's IBookmarkToggleMessageTarget,
                // then moves the row's download button to the bookmarked position.
                ExecuteEvents.Execute<IBookmarkToggleMessageTarget>(
                  target: selectedTerm.gameObject,
                  eventData: null,
                  functor: (reciever, eventData) => reciever.On()
                );
                selectedTerm.UpdateImageDownloadButtonUI(true);
            }
            image.SetActive(true);
        }
        else
        {
            if (selectedTerm != null)
            {
                ExecuteEvents.Execute<IBookmarkToggleMessageTarget>(
                   target: selectedTerm.gameObject,
                   eventData: null,
                   functor: (reciever, eventData) => reciever.Off()
                 );
                selectedTerm.UpdateImageDownloadButtonUI(false);
            }
            image.SetActive(false);
        }
    }

    void OnDestroy()
    {
        bookmark = null;
        bookmarkManager = null;
        manager = null;
        blist = null;
    }
}
